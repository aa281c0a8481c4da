/*
 * The camera's control values (view, slope, scroll, zoom, exposure, aperture, focus) and image
 * properties (brightness, contrast, hue, ... gain), each with a flag that the device has it and
 * one that it is set to automatic.
 */
namespace DaltaTix.VideoControl
{
	public class DevicePropertices
	{
		public bool[] hasControl;
		public bool[] ctrlAuto;
		public int[] control;
		public bool[] hasPropertices;
		public bool[] propAuto;
		public int[] propertices;

		public DevicePropertices(int ctrlCount, int propCount)
		{
			hasControl = new bool[ctrlCount];
			ctrlAuto = new bool[ctrlCount];
			control = new int[ctrlCount];
			hasPropertices = new bool[propCount];
			propAuto = new bool[propCount];
			propertices = new int[propCount];
		}

		public void Clear()
		{
			System.Array.Clear(hasControl, 0, hasControl.Length);
			System.Array.Clear(ctrlAuto, 0, ctrlAuto.Length);
			System.Array.Clear(control, 0, control.Length);
			System.Array.Clear(hasPropertices, 0, hasPropertices.Length);
			System.Array.Clear(propAuto, 0, propAuto.Length);
			System.Array.Clear(propertices, 0, propertices.Length);
		}
	}
}
