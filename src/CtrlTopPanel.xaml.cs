/*
 * User control whose code only loads its markup; it has no logic of its own.
 */
using System.Windows;
using System.Windows.Controls;

namespace DaltaTix
{
	/// <summary>
	/// Interaction logic for CtrlTopPanel.xaml
	/// </summary>
	public partial class CtrlTopPanel : UserControl
	{
		public CtrlTopPanel()
		{
			InitializeComponent();
		}
	}
}
