/*
 * Code-behind for a WPF list of PhotoData items bound to a ViewModel taken from DataContext. Mouse
 * handlers replace the ListBox's own click selection with custom single, Shift-range and
 * Ctrl-toggle selection. The same left press captures the mouse so that a following move starts a
 * drag of the item. Dropping on another item asks the model to rearrange the two, and dragging
 * near the list's top or bottom edge scrolls it. Double-click opens the photo through the model
 * and switches to tab 1.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace DaltaTix
{
	/// <summary>
	/// CtrlHistory.xaml 的交互逻辑
	/// </summary>
	public partial class CtrlHistory : UserControl
	{
		/// <summary>
		/// Null whenever DataContext is not a ViewModel, so the handlers below assume the control
		/// is bound before the user interacts with it.
		/// </summary>
		private ViewModel Model { get { return DataContext as ViewModel; } }

		public CtrlHistory()
		{
			InitializeComponent();
		}

		#region ListBox

		private void listHistory_PreviewMouseRightButtonUp(object sender, MouseButtonEventArgs e)
		{
			(sender as ListBox).ContextMenu.IsOpen = true;
		}

		/// <summary>
		/// Marking the right press handled keeps the ListBox from changing selection, so the
		/// context menu acts on the current selection.
		/// </summary>
		private void listHistory_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
		{
			e.Handled = true;
		}

		#endregion

		#region PhotoData

		private void PhotoData_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			ListBoxItem item = sender as ListBoxItem;
			Model.ViewPhotoData(item.Content as PhotoData);
			Model.SelectedTab = 1;
			e.Handled = true;
		}

		private void PhotoData_Selected(object sender, RoutedEventArgs e)
		{
			this.listHistory.ScrollIntoView((sender as ListBoxItem).Content as PhotoData);
			// Selection and deselection both refresh the model's count, so Shift and Ctrl changes
			// update it item by item.
			Model.RefreshPhotoCount();
		}

		private void PhotoData_Unselected(object sender, RoutedEventArgs e)
		{
			Model.RefreshPhotoCount();
		}

		/// <summary>
		/// Shift selects the span between the last selected item in list order and the clicked one.
		/// Ctrl flips the clicked item, because the flag is set true just before the flip. A plain
		/// click selects the item without clearing the others.
		/// </summary>
		private void PhotoData_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			ListBoxItem item = sender as ListBoxItem;
			if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift)) {
				Model.IsPhotoMultiSelection = true;
				PhotoData f = Model.PhotoList.Where(photo => photo.IsSelected).LastOrDefault();
				if (f != null) {
					int indexF = Model.PhotoList.IndexOf(f);
					int indexT = Model.PhotoList.IndexOf(item.DataContext as PhotoData);
					// With items 2 and 5 selected and item 3 clicked, the anchor is 5, so
					// Skip(3).Take(3) keeps items 3 to 5 and deselects 2.
					var list = Model.PhotoList.Skip(Math.Min(indexF, indexT)).Take(Math.Abs(indexT - indexF) + 1);
					foreach (var photo in Model.PhotoList) {
						photo.IsSelected = list.Contains(photo);
					}
				}
				else
				{
					item.IsSelected = true;
				}
			}
			else if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)) {
				Model.IsPhotoMultiSelection = true;
				item.IsSelected = Model.IsPhotoMultiSelection ? !item.IsSelected : true;
			}
			else
			{
				Model.IsPhotoMultiSelection = false;
				item.IsSelected = true;
			}
			// Capture is what PhotoData_MouseMove checks to start a drag. Marking the press
			// handled stops the ListBox from applying its own selection.
			item.CaptureMouse();
			this.listHistory.Focus();
			e.Handled = true;
		}

		private void PhotoData_MouseMove(object sender, MouseEventArgs e)
		{
			if ((sender as ListBoxItem).IsMouseCaptured)
			{
				ListBoxItem item = sender as ListBoxItem;
				// DoDragDrop returns only when the drag ends, so each captured move begins at most
				// one drag at a time.
				DragDrop.DoDragDrop(item, item.DataContext, DragDropEffects.Move);
			}
		}

		private void PhotoData_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			if ((sender as ListBoxItem).IsMouseCaptured)
			{
				(sender as ListBoxItem).ReleaseMouseCapture();
				e.Handled = true;
			}
		}

		private void PhotoData_Drop(object sender, DragEventArgs e)
		{
			PhotoData s = e.Data.GetData(typeof(PhotoData)) as PhotoData;
			PhotoData t = (sender as ListBoxItem).Content as PhotoData;
			// A drop with no PhotoData payload, or onto the dragged item itself, leaves the order
			// unchanged.
			if ((null == s) || (s == t))
				return;
			Model.ArrangePhotoData(s, t);
		}

		private void listHistory_PreviewDragOver(object sender, DragEventArgs e)
		{
			ListBox lst = sender as ListBox;

			Point pt = e.GetPosition(lst);
			// Each drag-over event within 20 pixels of the top or bottom scrolls 20 units toward
			// that edge.
			double delta = 20;
			if (pt.Y > (lst.ActualHeight - delta) || pt.Y < delta)
			{
				delta = (pt.Y < delta) ? (-delta) : delta;
				ScrollViewer scr = GetScrollInListBox(lst);
				if (null != scr)
					scr.ScrollToVerticalOffset(scr.VerticalOffset + delta);
			}
		}

		#region Helper
		/// <summary>
		/// Walks down the visual tree and returns the first ScrollViewer it meets. At each level it
		/// follows only the first non-null child.
		/// </summary>
		private ScrollViewer GetScrollInListBox(DependencyObject obj)
		{
			for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
			{
				DependencyObject curr = VisualTreeHelper.GetChild(obj, i);
				if (null != curr)
				{
					if (curr is ScrollViewer)
						return curr as ScrollViewer;
					else
						return GetScrollInListBox(curr);
				}
			}
			return null;
		}
		#endregion

		#endregion

		private void UserControl_Loaded(object sender, RoutedEventArgs e)
		{
			if (Model != null)
			{
				// Hands the model to menuHistory explicitly, since the menu does not pick up the
				// control's DataContext by itself.
				menuHistory.DataContext = Model;
			}
		}

		
	}
}
