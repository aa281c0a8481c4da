/*
 * Stand-in for the document camera and its SDK. It offers one camera with a few MJPG formats and
 * keeps the device state. A grab writes a plain generated frame (paper colour, a mark in the
 * top-left corner) of the current size: the format, cropped by the source rect, scaled to the
 * grabbed DPI, flipped and rotated, grey in any colour mode but 0, saved with its DPI in the format
 * its extension names. While playing, a frame is shown in the preview window and handed to the frame
 * callback twice a second. Auto-grab posts message 1369 with the grab's index to the notify window;
 * a recording is the frames as JPEGs in an AVI (MJPG). The file work (PDF, TIFF, ZIP, merge, rotate,
 * resize, colour dialog) is done for real; what only the SDK's own models do (OCR, text-direction
 * rotation, Hough deskew) is left out: DoOCR returns "", the RotateGrabbedFileBy* copy the file,
 * HoughDeskew keeps the single page. The image processing settings are taken and not applied; codes
 * are read in the QR code page it was handed. Where a picture camera.jpg lies beside the exe, it is
 * read afresh for each frame and stretched over it in place of the paper colour and the mark.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Threading;
using BitMiracle.LibTiff.Classic;
using Rect = System.Windows.Rect;
using Size = System.Windows.Size;

namespace DaltaTix.VideoControl
{
	public class VideoInput
	{
		public delegate void FrameCallback(IntPtr buffer, int width, int height, int channels, int step, IntPtr param);

		[DllImport("user32.dll")]
		private static extern bool PostMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

		private const int WM_AUTOGRAB = 1369;
		private static readonly string[] devices = { "Document Camera (vid_1a3c&pid_1025)" };
		private static readonly string[] formats = { "2592 x 1944, MJPG", "2048 x 1536, MJPG", "1600 x 1200, MJPG", "1280 x 960, MJPG", "640 x 480, MJPG" };

		private readonly object gate = new object();
		private IntPtr previewWindow, notifyWindow;
		private bool created, opened, playing;
		private int deviceIndex = -1;
		private float fovX, fovY;
		private Rect srcRect = new Rect(0, 0, 1, 1), maskRect;
		private Size grabbedDpi;
		private bool flipX, flipY, tiffLzw, aec = true, customExposure, barcode, qrcode;
		private int exposureLevel, qrCodePage = 65001;
		private EnhanceParameter enhance;
		private WhiteBalance balance;
		private DevicePropertices propertices = new DevicePropertices(7, 10);
		private FrameCallback frameCallback;
		private Bitmap lastFrame;
		private BarcodeInfo[] lastScan;
		private Timer autoGrabTimer, recordTimer, previewTimer;
		private FileStream recordStream;
		private List<int> recordFrames;
		private System.Drawing.Size recordSize;

		#region Device

		public void CreateInput(IntPtr hwnd)
		{
			previewWindow = hwnd;
			created = true;
		}

		public string[] GetDeviceList()
		{
			return (string[])devices.Clone();
		}

		public bool OpenDevice(int index)
		{
			opened = created && index >= 0 && index < devices.Length;
			deviceIndex = opened ? index : -1;
			return opened;
		}

		public void StartPlayDevice()
		{
			playing = opened;
			if (playing && previewTimer == null)
				previewTimer = new Timer(_ => PreviewFrame(), null, 0, 500);
		}

		/// <summary>
		/// While playing, shows a frame in the preview window and hands it to the frame callback
		/// twice a second.
		/// </summary>
		private void PreviewFrame()
		{
			lock (gate)
			{
				if (!playing)
					return;
				using (Bitmap frame = CreateFrame(false))
				{
					if (previewWindow != IntPtr.Zero)
						using (Graphics g = Graphics.FromHwnd(previewWindow))
							g.DrawImage(frame, g.VisibleClipBounds);
					FrameCallback callback = frameCallback;
					if (callback == null)
						return;
					BitmapData data = frame.LockBits(new Rectangle(0, 0, frame.Width, frame.Height), ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
					callback(data.Scan0, data.Width, data.Height, 3, data.Stride, IntPtr.Zero);
					frame.UnlockBits(data);
				}
			}
		}

		public void CloseDevice()
		{
			StopAutoGrab();
			StopDeviceRecord();
			playing = opened = false;
			deviceIndex = -1;
			if (previewTimer != null)
				previewTimer.Dispose();
			previewTimer = null;
		}

		public void ReleaseVideoInput()
		{
			CloseDevice();
			created = false;
			previewWindow = IntPtr.Zero;
		}

		public bool IsCamOpened { get { return opened; } }

		/// <summary>
		/// The open device's vid and pid ("1a3c1025"), "0" while none is open.
		/// </summary>
		public string DeviceType { get { return opened ? new DeviceInfo(devices[deviceIndex], deviceIndex).VidPid : "0"; } }

		public bool IsAECSupport { get { return true; } }
		public bool IsDAECSupport { get { return true; } }
		public bool IsHDRSupport { get { return true; } }
		public bool IsUndistortSupport { get { return true; } }

		public void ShowDevicePages()
		{
			// The stand-in device has no driver property pages.
		}

		public void SetDeviceNotifyWindow(IntPtr hwnd)
		{
			notifyWindow = hwnd;
		}

		public void SetFrameCallback(FrameCallback callback)
		{
			frameCallback = callback;
		}

		#endregion

		#region Format, FOV and DPI

		/// <summary>
		/// Index of the current format in GetDeviceFormatName.
		/// </summary>
		public int Resolution { get; set; }

		public string[] GetDeviceFormatName()
		{
			return (string[])formats.Clone();
		}

		public void SetDeviceFormatName(string name)
		{
			int index = Array.IndexOf(formats, name);
			if (index >= 0)
				Resolution = index;
		}

		/// <summary>
		/// Pixels of the current format.
		/// </summary>
		public Size GetDeviceFormat()
		{
			Match m = Regex.Match(formats[Resolution], @"(\d+) x (\d+)");
			return new Size(int.Parse(m.Groups[1].Value), int.Parse(m.Groups[2].Value));
		}

		public void SetDeviceFormatScale(float scaleX, float scaleY)
		{
		}

		/// <summary>
		/// Field of view in cm of what the source rect leaves.
		/// </summary>
		public void SetDeviceFOV(float x, float y)
		{
			fovX = x;
			fovY = y;
		}

		public Size GetDeviceFOV()
		{
			return new Size(fovX, fovY);
		}

		/// <summary>
		/// The format's pixels (within the source rect) over the field of view, at 2.54 cm an inch;
		/// 0 while the field of view is not set.
		/// </summary>
		public Size GetDeviceDPI()
		{
			Size format = GetDeviceFormat();
			return new Size(fovX > 0 ? format.Width * srcRect.Width * 2.54 / fovX : 0,
				fovY > 0 ? format.Height * srcRect.Height * 2.54 / fovY : 0);
		}

		/// <summary>
		/// Part of the frame (0-1) that is shown and grabbed; an empty rect is the whole frame.
		/// </summary>
		public void SetDeviceSrcRect(Rect rect)
		{
			srcRect = rect.Width > 0 && rect.Height > 0 ? rect : new Rect(0, 0, 1, 1);
		}

		public void SetDeviceMaskRect(Rect rect)
		{
			maskRect = rect;
		}

		public Rect GetDeviceMaskRect()
		{
			return maskRect;
		}

		/// <summary>
		/// DPI that grabbed frames are scaled to and saved with.
		/// </summary>
		public void SetGrabbedDPI(Size dpi)
		{
			grabbedDpi = dpi;
		}

		#endregion

		#region Capture

		/// <summary>
		/// 0, 90, 180 or 270 degrees clockwise.
		/// </summary>
		public int Rotate { get; set; }

		/// <summary>
		/// 0 is colour; any other mode gives grey frames here.
		/// </summary>
		public int ColorMode { get; set; }

		/// <summary>
		/// JPEG quality, 0-1.
		/// </summary>
		public float JpegQuality { get; set; } = 0.7f;

		public void DeviceFlipX(bool flip)
		{
			flipX = flip;
		}

		public void DeviceFlipY(bool flip)
		{
			flipY = flip;
		}

		public bool GrabImage(string filename)
		{
			lock (gate)
			{
				if (!playing)
					return false;
				try
				{
					Bitmap frame = CreateFrame();
					Save(frame, filename, JpegQuality);
					if (lastFrame != null)
						lastFrame.Dispose();
					lastFrame = frame;
					lastScan = null;
					return true;
				}
				catch (Exception)
				{
					return false;
				}
			}
		}

		/// <summary>
		/// The three exposures are not merged here: it writes one frame.
		/// </summary>
		public bool HdrTakeThreeImages(string filename, int ctrlIndex, float delay, int value1, int value2, int value3)
		{
			return GrabImage(filename);
		}

		/// <summary>
		/// Grabs the white paper that background removal works from.
		/// </summary>
		public bool GrabBackgroundFile(string filename)
		{
			if (!GrabImage(filename))
				return false;
			LoadDeviceBackgroundFile(filename);
			return true;
		}

		/// <summary>
		/// A frame of the format cropped by the source rect; a grabbed one is scaled to the grabbed DPI.
		/// </summary>
		private Bitmap CreateFrame(bool grabbed = true)
		{
			Size format = GetDeviceFormat();
			Size dpi = GetDeviceDPI();
			double scaleX = grabbed && grabbedDpi.Width > 0 && dpi.Width > 0 ? grabbedDpi.Width / dpi.Width : 1;
			double scaleY = grabbed && grabbedDpi.Height > 0 && dpi.Height > 0 ? grabbedDpi.Height / dpi.Height : 1;
			int width = Math.Max(1, (int)Math.Round(format.Width * srcRect.Width * scaleX));
			int height = Math.Max(1, (int)Math.Round(format.Height * srcRect.Height * scaleY));

			Bitmap frame = new Bitmap(width, height, PixelFormat.Format24bppRgb);
			frame.SetResolution(grabbedDpi.Width > 0 ? (float)grabbedDpi.Width : 96f, grabbedDpi.Height > 0 ? (float)grabbedDpi.Height : 96f);
			using (Graphics g = Graphics.FromImage(frame))
			using (Bitmap picture = ReadCameraPicture())
			{
				if (picture == null)
				{
					g.Clear(ColorMode == 0 ? Color.FromArgb(240, 236, 225) : Color.FromArgb(235, 235, 235));
					g.FillRectangle(ColorMode == 0 ? Brushes.SteelBlue : Brushes.DimGray, 0, 0, width / 4, height / 4);
				}
				else
					using (ImageAttributes attributes = new ImageAttributes())
					{
						attributes.SetWrapMode(WrapMode.TileFlipXY);
						if (ColorMode != 0)
							attributes.SetColorMatrix(new ColorMatrix(new[]
							{
								new[] { 0.299f, 0.299f, 0.299f, 0, 0 }, new[] { 0.587f, 0.587f, 0.587f, 0, 0 },
								new[] { 0.114f, 0.114f, 0.114f, 0, 0 }, new[] { 0f, 0, 0, 1, 0 }, new[] { 0f, 0, 0, 0, 1 }
							}));
						g.DrawImage(picture, new Rectangle(0, 0, width, height),
							(float)(srcRect.X * picture.Width), (float)(srcRect.Y * picture.Height),
							(float)(srcRect.Width * picture.Width), (float)(srcRect.Height * picture.Height),
							GraphicsUnit.Pixel, attributes);
					}
			}
			if (flipX)
				frame.RotateFlip(RotateFlipType.RotateNoneFlipX);
			if (flipY)
				frame.RotateFlip(RotateFlipType.RotateNoneFlipY);
			frame.RotateFlip(ToRotateFlip(Rotate));
			return frame;
		}

		/// <summary>
		/// The picture camera.jpg beside the exe, read afresh so that the file is not held; null
		/// without one, or where it is no picture.
		/// </summary>
		private static Bitmap ReadCameraPicture()
		{
			string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "camera.jpg");
			try
			{
				using (MemoryStream stream = new MemoryStream(File.ReadAllBytes(file)))
				using (Image image = Image.FromStream(stream))
					return new Bitmap(image);
			}
			catch (Exception)
			{
				return null;
			}
		}

		#endregion

		#region Auto-grab

		/// <summary>
		/// Grabs filePath + index (0000) + fileExt every msec and posts message 1369 with the index
		/// to the notify window. Grabbing on a scene change (isTimer false) grabs on the same timer.
		/// </summary>
		public void StartAutoGrab(bool isTimer, int msec, string filePath, string fileExt, int stableLow, int stableHigh, int cellNum, int cellSel, int lowIntensity)
		{
			StopAutoGrab();
			int index = 0;
			autoGrabTimer = new Timer(state =>
			{
				int i = Interlocked.Increment(ref index);
				if (GrabImage(string.Format("{0}{1:0000}{2}", filePath, i, fileExt)))
					PostMessage(notifyWindow, WM_AUTOGRAB, IntPtr.Zero, new IntPtr(i));
			}, null, msec, msec);
		}

		public void StopAutoGrab()
		{
			if (autoGrabTimer != null)
				autoGrabTimer.Dispose();
			autoGrabTimer = null;
		}

		#endregion

		#region Record

		public void SetDeviceRecordCodec(string codec)
		{
		}

		public void SetDeviceRecordBitrate(int bitrate)
		{
		}

		/// <summary>
		/// Records ten frames a second, as JPEGs in an AVI (MJPG), until StopDeviceRecord.
		/// </summary>
		public void StartDeviceRecord(string filename)
		{
			StopDeviceRecord();
			lock (gate)
			{
				using (Bitmap first = CreateFrame(false))
					recordSize = first.Size;
				recordFrames = new List<int>();
				recordStream = new FileStream(filename, FileMode.Create);
				WriteAviHeader(4);
			}
			recordTimer = new Timer(state =>
			{
				lock (gate)
				{
					if (recordStream == null || !playing)
						return;
					using (Bitmap frame = CreateFrame(false))
					using (MemoryStream jpeg = new MemoryStream())
					{
						SaveJpeg(frame, jpeg, JpegQuality);
						BinaryWriter writer = new BinaryWriter(recordStream);
						writer.Write(System.Text.Encoding.ASCII.GetBytes("00dc"));
						writer.Write((int)jpeg.Length);
						jpeg.WriteTo(recordStream);
						if (jpeg.Length % 2 == 1)
							recordStream.WriteByte(0);
						recordFrames.Add((int)jpeg.Length);
					}
				}
			}, null, 0, 100);
		}

		/// <summary>
		/// Ends the recording and returns its file, or null when none was running.
		/// </summary>
		public string StopDeviceRecord()
		{
			if (recordStream == null)
				return null;
			recordTimer.Dispose();
			lock (gate)
			{
				long moviEnd = recordStream.Length;
				BinaryWriter writer = new BinaryWriter(recordStream);
				writer.Write(System.Text.Encoding.ASCII.GetBytes("idx1"));
				writer.Write(recordFrames.Count * 16);
				int offset = 4;
				foreach (int size in recordFrames)
				{
					writer.Write(System.Text.Encoding.ASCII.GetBytes("00dc"));
					writer.Write(0x10);
					writer.Write(offset);
					writer.Write(size);
					offset += 8 + size + size % 2;
				}
				WriteAviHeader(moviEnd - 220);
				string filename = recordStream.Name;
				recordStream.Dispose();
				recordStream = null;
				return filename;
			}
		}

		/// <summary>
		/// Writes the AVI's headers, 224 bytes at the start of the file, up to the movi list's data.
		/// </summary>
		private void WriteAviHeader(long moviSize)
		{
			BinaryWriter writer = new BinaryWriter(recordStream);
			Action<string> tag = name => writer.Write(System.Text.Encoding.ASCII.GetBytes(name));
			int width = recordSize.Width, height = recordSize.Height, frames = recordFrames.Count;
			long length = Math.Max(recordStream.Length, 224);
			recordStream.Position = 0;
			tag("RIFF"); writer.Write((int)(length - 8)); tag("AVI ");
			tag("LIST"); writer.Write(192); tag("hdrl");
			tag("avih"); writer.Write(56);
			foreach (int value in new[] { 100000, 0, 0, 0x10, frames, 0, 1, 0, width, height, 0, 0, 0, 0 })
				writer.Write(value);
			tag("LIST"); writer.Write(116); tag("strl");
			tag("strh"); writer.Write(56); tag("vids"); tag("MJPG");
			foreach (int value in new[] { 0, 0, 0, 1, 10, 0, frames, 0, -1, 0 })
				writer.Write(value);
			foreach (short value in new short[] { 0, 0, (short)width, (short)height })
				writer.Write(value);
			tag("strf"); writer.Write(40); writer.Write(40); writer.Write(width); writer.Write(height);
			writer.Write((short)1); writer.Write((short)24); tag("MJPG"); writer.Write(width * height * 3);
			writer.Write(new byte[16]);
			tag("LIST"); writer.Write((int)moviSize); tag("movi");
			writer.Flush();
			recordStream.Position = recordStream.Length;
		}

		#endregion

		#region Settings

		public void SetDeviceEnhance(EnhanceParameter parameter)
		{
			enhance = parameter;
		}

		public EnhanceParameter GetDeviceEnhance()
		{
			return enhance;
		}

		public void SetDeviceWhiteBalance(WhiteBalance whiteBalance)
		{
			balance = whiteBalance;
		}

		public WhiteBalance GetDeviceWhiteBalance()
		{
			return balance;
		}

		public void SetDevicePropertices(DevicePropertices value)
		{
			propertices = value;
		}

		public DevicePropertices GetDevicePropertices()
		{
			return propertices;
		}

		/// <summary>
		/// Back to the driver's defaults: no control or property set, automatic exposure.
		/// </summary>
		public void SetDefaultPropertices()
		{
			propertices = new DevicePropertices(7, 10);
			aec = true;
		}

		/// <summary>
		/// The exposure control (control 4 of the propertices).
		/// </summary>
		public int GetDeviceExposure()
		{
			return propertices.control[4];
		}

		public void SetAecAndAgc(bool enable)
		{
			aec = enable;
		}

		public bool GetAecAndAgc()
		{
			return aec;
		}

		public void SetDeviceCustomExposure(bool enable, int low, int high)
		{
			customExposure = enable;
		}

		public bool GetDeviceCustomExposureEnable()
		{
			return customExposure;
		}

		public void SetDeviceExposureLevel(int level)
		{
			exposureLevel = level;
		}

		public int GetDeviceExposureLevel()
		{
			return exposureLevel;
		}

		public int BinarizeMethod { get; set; }

		public bool WatermarkEnable { get; set; }

		public void SetBinarizeAdaptive(float rate, int x, int y, int low, int high) { }
		public void SetColorPreview(bool enable) { }
		public void SetDeskewPreview(bool enable) { }
		public void SetDeskewTwoPass(bool enable) { }
		public void SetDeviceDeskew(bool enable) { }
		public void SetDeviceDeskewSetting(int method, int reserveX, int reserveY) { }
		public void SetDeviceBackground(bool enable) { }
		public void LoadDeviceBackgroundFile(string filename) { }
		public void SetDeviceCleanBackground(bool enable) { }
		public void SetDeviceCleanBackgroundThreshold(float threshold) { }
		public void SetDeviceCleanBackgroundThreshold2(float threshold) { }
		public void SetDeviceCleanFinger(bool enable) { }
		public void SetCleanFingerSettings(int blue, int red, int range, double distance) { }
		public void SetDeviceCleanShadow(bool enable) { }
		public void SetDeviceCorrectCurve(bool enable) { }
		public void SetDeviceFillBorder(bool enable) { }
		public void SetDeviceFillHole(bool enable) { }
		public void SetDeviceMugshot(bool enable) { }
		public void SetDeviceMugshotThreshold(int threshold) { }
		public void SetDeviceColorFilter(int color, int alpha) { }
		public void SetDeviceUndistort(bool enable) { }
		public void SetDeviceUndistortTrapezoid(double lambda, double increase) { }
		public void SetDeviceRuler(bool enable) { }
		public void LoadDeviceRulerFile(string filename) { }
		public void SetGrabChessOnly(bool enable) { }
		public void SetDeviceWatermark(string content, string fontName, Rect rect, float fontSize, int color, int alpha) { }
		public void SetDeviceWatermarkImage(string filename, Rect rect, int alpha) { }
		public void SetDeviceWatermarkAlign(int align) { }
		public void SetDeviceLEDControl(int index) { }
		public void SetAutoRotateDir(string path) { }
		public void SetTypefaceAnnSettings(int amount, int resize) { }
		public void SetTypefaceRadicalSettings(int amount) { }
		public void SetWorkerThread(bool enable) { }
		public void SetQRcodeEncoding(int codePage) { qrCodePage = codePage; }

		public bool SetDeviceSensorGPIOLight(int index)
		{
			return true;
		}

		public void SetDeviceBarcode(bool enable)
		{
			barcode = enable;
		}

		public void SetDeviceQRcode(bool enable)
		{
			qrcode = enable;
		}

		public void SetTiffLzw(bool enable)
		{
			tiffLzw = enable;
		}

		#endregion

		#region Recognition

		/// <summary>
		/// OCR needs the SDK's own engine: always empty ("not available").
		/// </summary>
		public string DoOCR(string filename, int language)
		{
			return string.Empty;
		}

		/// <summary>
		/// The codes BarcodeR finds in the last grabbed frame, read in the code page SetQRcodeEncoding
		/// was handed; none while barcodes are off.
		/// </summary>
		public BarcodeInfo[] GetBarcodeResult()
		{
			if (!barcode)
				return new BarcodeInfo[0];
			return ScanLastFrame();
		}

		/// <summary>
		/// The QR codes' texts in the last grabbed frame; none while QR codes are off.
		/// </summary>
		public string[] GetQRcodeResult()
		{
			if (!qrcode)
				return new string[0];
			return ScanLastFrame().Where(b => b.CodeType == 6).Select(b => b.Barcode).ToArray();
		}

		/// <summary>
		/// The codes in the last grabbed frame, scanned once a frame (the barcode and QR results share it).
		/// </summary>
		private BarcodeInfo[] ScanLastFrame()
		{
			lock (gate)
			{
				if (lastFrame == null)
					return new BarcodeInfo[0];
				if (lastScan != null)
					return lastScan;
				BitmapData data = lastFrame.LockBits(new Rectangle(0, 0, lastFrame.Width, lastFrame.Height), ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
				byte[] dib = BarcodeR.CreateDIB(data.Scan0, data.Width, data.Height, 3, data.Stride);
				lastFrame.UnlockBits(data);

				BarcodeR reader = new BarcodeR();
				BarcodeInfo[] infos = new BarcodeInfo[reader.ScanBarcodeFromBuffer(dib, System.Text.Encoding.GetEncoding(qrCodePage).WebName)];
				for (int i = 0; i < infos.Length; i++)
				{
					Rect rect = reader.GetBarcodePosition(i);
					rect.Y = lastFrame.Height - rect.Top;
					string text = reader.GetBarcodeString(i);
					int type = reader.GetBarcodeType(i);
					infos[i] = new BarcodeInfo { Barcode = text, Position = rect, CodeType = type, CodeTypeName = reader.GetBarcodeTypeName(type) };
				}
				return lastScan = infos;
			}
		}

		/// <summary>
		/// Text-direction rotation needs the SDK's models: the file is copied as it is.
		/// </summary>
		public void RotateGrabbedFileByXml(string src, string dst) { CopyFile(src, dst); }
		public void RotateGrabbedFileByAnn(string src, string dst) { CopyFile(src, dst); }
		public void RotateGrabbedFileByRadical(string src, string dst) { CopyFile(src, dst); }
		public void RotateGrabbedFileByTwoMethods(string src, string dst) { CopyFile(src, dst); }
		public void RotateGrabbedFileByThreeMethods(string src, string dst, float firstArea, float secondArea) { CopyFile(src, dst); }

		/// <summary>
		/// Page splitting needs the SDK's models: the source is written into the folder as its
		/// single page, and 1 (pages) is returned.
		/// </summary>
		public int HoughDeskew(string src, string folder, int method)
		{
			File.Copy(src, Path.Combine(folder, "page0001" + Path.GetExtension(src)), true);
			return 1;
		}

		private static void CopyFile(string src, string dst)
		{
			if (!string.Equals(Path.GetFullPath(src), Path.GetFullPath(dst), StringComparison.OrdinalIgnoreCase))
				File.Copy(src, dst, true);
		}

		#endregion

		#region File work

		public bool JpegToPdf(string[] files, string target)
		{
			try
			{
				ITextSharp.CreatePdf(target, files, null, null);
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

		public bool JpegToTiff(string[] files, string target)
		{
			return JpegToTiff(files, target, null, null);
		}

		/// <summary>
		/// Writes the images as the pages of one TIFF (24-bit RGB, LZW after SetTiffLzw(true)),
		/// reporting 0-100 after each page, then calls completed.
		/// </summary>
		public bool JpegToTiff(string[] files, string target, Action<int> progress, Action completed)
		{
			try
			{
				using (Tiff tiff = Tiff.Open(target, "w"))
				{
					if (tiff == null)
						return false;
					for (int page = 0; page < files.Length; page++)
					{
						using (Bitmap bitmap = new Bitmap(files[page]))
						{
							int width = bitmap.Width, height = bitmap.Height;
							tiff.SetField(TiffTag.IMAGEWIDTH, width);
							tiff.SetField(TiffTag.IMAGELENGTH, height);
							tiff.SetField(TiffTag.BITSPERSAMPLE, 8);
							tiff.SetField(TiffTag.SAMPLESPERPIXEL, 3);
							tiff.SetField(TiffTag.PHOTOMETRIC, Photometric.RGB);
							tiff.SetField(TiffTag.PLANARCONFIG, PlanarConfig.CONTIG);
							tiff.SetField(TiffTag.COMPRESSION, tiffLzw ? Compression.LZW : Compression.NONE);
							tiff.SetField(TiffTag.ROWSPERSTRIP, tiff.DefaultStripSize(0));
							tiff.SetField(TiffTag.XRESOLUTION, bitmap.HorizontalResolution);
							tiff.SetField(TiffTag.YRESOLUTION, bitmap.VerticalResolution);
							tiff.SetField(TiffTag.RESOLUTIONUNIT, ResUnit.INCH);
							tiff.SetField(TiffTag.SUBFILETYPE, FileType.PAGE);
							tiff.SetField(TiffTag.PAGENUMBER, page, files.Length);

							BitmapData data = bitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
							byte[] row = new byte[width * 3];
							for (int y = 0; y < height; y++)
							{
								Marshal.Copy(data.Scan0 + y * data.Stride, row, 0, row.Length);
								for (int x = 0; x < row.Length; x += 3)
								{
									byte b = row[x];
									row[x] = row[x + 2];
									row[x + 2] = b;
								}
								tiff.WriteScanline(row, y);
							}
							bitmap.UnlockBits(data);
							tiff.WriteDirectory();
						}
						if (progress != null)
							progress((page + 1) * 100 / files.Length);
					}
				}
			}
			catch (Exception)
			{
				return false;
			}
			if (completed != null)
				completed();
			return true;
		}

		/// <summary>
		/// Zips the files of the "a|b|c" list, flat, into target. System.IO.Compression has no
		/// encryption, so the password (the program passes none) is not used.
		/// </summary>
		public void ImageToZip(string files, string target, string password)
		{
			using (ZipArchive zip = new ZipArchive(File.Create(target), ZipArchiveMode.Create))
				foreach (string file in files.Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries))
					zip.CreateEntryFromFile(file, Path.GetFileName(file));
		}

		/// <summary>
		/// Merges the images into dst: method 0 side by side, 1 stacked, 2 a two-by-two grid, on
		/// white, at the first image's DPI. The mask index is not used here.
		/// </summary>
		public bool CombineImages(string[] files, string dst, int method, int mask)
		{
			try
			{
				Bitmap[] images = files.Select(Load).ToArray();
				int cellWidth = images.Max(i => i.Width), cellHeight = images.Max(i => i.Height);
				int width = method == 0 ? images.Sum(i => i.Width) : method == 1 ? cellWidth : cellWidth * 2;
				int height = method == 0 ? cellHeight : method == 1 ? images.Sum(i => i.Height) : cellHeight * ((images.Length + 1) / 2);
				using (Bitmap result = new Bitmap(width, height, PixelFormat.Format24bppRgb))
				{
					result.SetResolution(images[0].HorizontalResolution, images[0].VerticalResolution);
					using (Graphics g = Graphics.FromImage(result))
					{
						g.Clear(Color.White);
						int x = 0, y = 0;
						for (int i = 0; i < images.Length; i++)
						{
							if (method == 2)
							{
								x = i % 2 * cellWidth;
								y = i / 2 * cellHeight;
							}
							g.DrawImage(images[i], x, y, images[i].Width, images[i].Height);
							if (method == 0)
								x += images[i].Width;
							else if (method == 1)
								y += images[i].Height;
							images[i].Dispose();
						}
					}
					Save(result, dst, JpegQuality);
				}
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// Rotates the image file in place by 90, 180 or 270 degrees clockwise.
		/// </summary>
		public void FileRotate(string filename, int angle)
		{
			using (Bitmap bitmap = Load(filename))
			{
				bitmap.RotateFlip(ToRotateFlip(angle));
				Save(bitmap, filename, JpegQuality);
			}
		}

		/// <summary>
		/// Resamples src from its own DPI to dpi and saves it as dst with that DPI. A grabbed PDF,
		/// which GDI+ can't read, is kept at the DPI it was grabbed with.
		/// </summary>
		public void ResizeGrabbedFileDPI(string src, string dst, Size dpi)
		{
			if (Path.GetExtension(src).Equals(".pdf", StringComparison.OrdinalIgnoreCase))
			{
				CopyFile(src, dst);
				return;
			}
			using (Bitmap source = Load(src))
			{
				int width = Math.Max(1, (int)Math.Round(source.Width * dpi.Width / source.HorizontalResolution));
				int height = Math.Max(1, (int)Math.Round(source.Height * dpi.Height / source.VerticalResolution));
				using (Bitmap result = new Bitmap(width, height, PixelFormat.Format24bppRgb))
				{
					result.SetResolution((float)dpi.Width, (float)dpi.Height);
					using (Graphics g = Graphics.FromImage(result))
					{
						g.InterpolationMode = InterpolationMode.HighQualityBicubic;
						g.DrawImage(source, 0, 0, width, height);
					}
					Save(result, dst, JpegQuality);
				}
			}
		}

		/// <summary>
		/// Opens the Windows colour dialog over the window and returns the chosen colour as
		/// 0x00BBGGRR, or the given one when it is cancelled.
		/// </summary>
		public int ShowColorDialog(IntPtr hwnd, int color, bool fullOpen)
		{
			using (System.Windows.Forms.ColorDialog dialog = new System.Windows.Forms.ColorDialog())
			{
				dialog.Color = ColorTranslator.FromWin32(color);
				dialog.FullOpen = fullOpen;
				System.Windows.Forms.NativeWindow owner = new System.Windows.Forms.NativeWindow();
				owner.AssignHandle(hwnd);
				try
				{
					if (dialog.ShowDialog(owner) == System.Windows.Forms.DialogResult.OK)
						return ColorTranslator.ToWin32(dialog.Color);
				}
				finally
				{
					owner.ReleaseHandle();
				}
			}
			return color;
		}

		/// <summary>
		/// The image file as a bitmap in memory (the file is not held open), with its DPI.
		/// </summary>
		private static Bitmap Load(string filename)
		{
			using (Image image = Image.FromFile(filename))
			{
				Bitmap bitmap = new Bitmap(image);
				bitmap.SetResolution(image.HorizontalResolution, image.VerticalResolution);
				return bitmap;
			}
		}

		/// <summary>
		/// Saves in the format the extension names (.bmp, .png, .tif, .gif, .pdf as one JPEG page),
		/// JPEG otherwise.
		/// </summary>
		private static void Save(Bitmap bitmap, string filename, float quality)
		{
			switch (Path.GetExtension(filename).ToLowerInvariant())
			{
				case ".bmp":
					bitmap.Save(filename, ImageFormat.Bmp);
					break;
				case ".png":
					bitmap.Save(filename, ImageFormat.Png);
					break;
				case ".tif":
				case ".tiff":
					bitmap.Save(filename, ImageFormat.Tiff);
					break;
				case ".gif":
					bitmap.Save(filename, ImageFormat.Gif);
					break;
				case ".pdf":
					string page = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".jpg");
					using (FileStream stream = new FileStream(page, FileMode.Create))
						SaveJpeg(bitmap, stream, quality);
					DaltaTix.ITextSharp.CreatePdf(filename, new[] { page }, null, null);
					File.Delete(page);
					break;
				default:
					using (FileStream stream = new FileStream(filename, FileMode.Create))
						SaveJpeg(bitmap, stream, quality);
					break;
			}
		}

		private static void SaveJpeg(Bitmap bitmap, Stream stream, float quality)
		{
			ImageCodecInfo jpeg = ImageCodecInfo.GetImageEncoders().First(c => c.FormatID == ImageFormat.Jpeg.Guid);
			using (EncoderParameters parameters = new EncoderParameters(1))
			{
				parameters.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, (long)(quality * 100));
				bitmap.Save(stream, jpeg, parameters);
			}
		}

		private static RotateFlipType ToRotateFlip(int angle)
		{
			switch ((angle % 360 + 360) % 360)
			{
				case 90: return RotateFlipType.Rotate90FlipNone;
				case 180: return RotateFlipType.Rotate180FlipNone;
				case 270: return RotateFlipType.Rotate270FlipNone;
				default: return RotateFlipType.RotateNoneFlipNone;
			}
		}

		#endregion
	}
}
