/*
 * The camera's white balance: automatic, or the red, green and blue gains. A struct, so that
 * assigning it copies and its fields can be set on a field that was never initialised.
 */
namespace DaltaTix.VideoControl
{
	public struct WhiteBalance
	{
		public bool autoWhiteBalance;
		public int red;
		public int green;
		public int blue;
	}
}
