/*
 * One barcode found in a frame: its text (Barcode and BarcodeText name the same value), where it
 * lies, and its type (6 is a QR code).
 */
using System.Windows;

namespace DaltaTix.VideoControl
{
	public class BarcodeInfo
	{
		public string Barcode { get; set; }
		public string BarcodeText { get => Barcode; set => Barcode = value; }
		public Rect Position { get; set; }
		public int CodeType { get; set; }
		public string CodeTypeName { get; set; }
	}
}
