/*
 * Image enhancement settings that the camera applies to its frames. A struct, so that assigning it
 * copies (Enhance = DefaultEnhance) and its fields can be set on a field that was never initialised.
 */
namespace DaltaTix.VideoControl
{
	public struct EnhanceParameter
	{
		public bool enhance;
		public int hue;
		public int saturate;
		public int gain;
		public int sharp;
		public int smooth;
		public float contrast;
		public float gamma;
		public float sharpScale;
		public float smoothSigma;
		public float vignetting;
	}
}
