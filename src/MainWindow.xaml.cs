/*
 * Hosts the main capture window: the constructor builds the ViewModel, fills it with localized
 * strings and makes it the DataContext, then embeds a Windows Forms VideoInputHost whose native
 * handle is given to the model's video input. FirstStart must be called after construction; it
 * loads the saved configuration into the model, builds the device list, creates the advanced
 * settings window and opens the configured devices. Button and slider handlers mostly forward to
 * the model or its videoInput and start named Storyboards from the window resources to show or
 * hide panels. A window message hook routes two custom messages to grab actions. Window_Closing
 * saves settings, releases the devices and turns both LED controls to index 0.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Controls;
using System.IO;
using DaltaTix.VideoControl;
using System.Windows.Media.Animation;
using System.Windows.Input;

namespace DaltaTix
{
	/// <summary>
	/// MainWindow.xaml에 대한 상호 작용 논리
	/// </summary>
	public partial class MainWindow : Window
	{
		/// <summary>
		/// Shared view model: it is this window's DataContext and also winAdvanced's, and it calls
		/// back into the window through GetParentWin and OnLoadParameter.
		/// </summary>
		public ViewModel Model;
		/// <summary>
		/// Created only in FirstStart, so the three buttons that show it rely on FirstStart having
		/// run.
		/// </summary>
		WinAdvanced winAdvanced;

		/// <summary>
		/// Full field of view captured when the source-rect slider leaves 1.0; the crop rectangle
		/// is scaled against it, and it is restored when the slider returns to 1.0.
		/// </summary>
		float fovMaxX;
		float fovMaxY;

		/// <summary>
		/// Snapshot taken when the DPI panel opens so that btnDpiCancel_Click can restore the field
		/// of view and the DPI selection.
		/// </summary>
		float fovXtemp;
		float fovYtemp;
		Size dpiTemp;

		/// <summary>
		/// The window's HWND exists only from this point, so the message hook is attached here;
		/// Window_Closing removes it.
		/// </summary>
		protected override void OnSourceInitialized(EventArgs e)
		{
			base.OnSourceInitialized(e);

			HwndSource source = PresentationSource.FromVisual(this) as HwndSource;
			source.AddHook(HandleMessages);
		}

		public MainWindow(string lang)
		{
			// Because InitializeComponent has not run yet, the window's own XAML resources are not
			// loaded, so these keys resolve from application-level resources; FindResource throws
			// if a key is missing.
			Model = new ViewModel();
			Model.SetLanguage(lang);
			Model.STRING_Start = this.FindResource("strStart") as string;
			Model.STRING_Stop = this.FindResource("strStop") as string;
			Model.STRING_AEC0 = this.FindResource("strAutoExpourse") as string;
			Model.STRING_AEC1 = this.FindResource("strAutoExpourseDaec") as string;
			Model.STRING_SaveComplete = this.FindResource("strSaveComplete") as string;
			Model.STRING_Record = this.FindResource("strRecord") as string;
			Model.STRING_SDRTip1 = this.FindResource("strSDRemovalTip") as string;
			Model.STRING_SDRTip2 = this.FindResource("strSDRemovalExist") as string;
			Model.STRING_PdfSuccess = this.FindResource("strCreatePDF") as string;
			Model.STRING_TiffSuccess = this.FindResource("strCreateTiff") as string;
			Model.STRING_NoMODI = this.FindResource("strModiError") as string;
			Model.STRING_Timer = this.FindResource("strGrabTip") as string;
			Model.STRING_IDError = this.FindResource("strIDError") as string;
			Model.STRING_Smart = this.FindResource("strGrabTip") as string;
			Model.STRING_InvalidName = this.FindResource("strInvalidFile") as string;
			Model.STRING_FileExist = this.FindResource("strFileExist") as string;
			Model.STRING_Processing = this.FindResource("strProcessing") as string;

			// Set before InitializeComponent so bindings created by the XAML resolve against Model
			// straight away.
			DataContext = Model;
			InitializeComponent();

			Model.GetParentWin = () => this;
			Model.OnLoadParameter = LoadParameter;

			// Reading Handle on the Windows Forms control creates its native window, and that
			// handle is what InitializeVideoInput receives.
			VideoInputHost playerHost = new VideoInputHost();
			winFormHost.Child = playerHost;

			Model.InitializeVideoInput(playerHost.Handle);
		}

		/// <summary>
		/// Steps depend on their order: the device list must exist before FlowControl searches it,
		/// and the slider handler is attached only after LoadParameter has applied the saved
		/// values.
		/// </summary>
		public void FirstStart()
		{
			Model.winTip = new WinTip();
			Model.winTip.Owner = this;

			LoadParameter();
			sldSrcRect.ValueChanged += new RoutedPropertyChangedEventHandler<double>(sldSrcRect_ValueChanged);

			Model.CreateDeviceList();

			winAdvanced = new WinAdvanced();
			winAdvanced.DataContext = Model;
			winAdvanced.Owner = this;

			// Forces a layout pass on the photo viewer grid at the window's current size.
			photoViewer.gridMain.Measure(this.RenderSize);
			photoViewer.gridMain.Arrange(new Rect(new Point(), this.DesiredSize));

			FlowControl();
		}

		/// <summary>
		/// Auto grab is switched off before anything is released. Settings, properties and the
		/// "Main" config are saved, the video input is released, a second device is closed if it
		/// was open, and both LED controls are set to index 0.
		/// </summary>
		private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			Model.IsAutoGrabChecked = false;

			HwndSource source = PresentationSource.FromVisual(this) as HwndSource;
			source.RemoveHook(HandleMessages);

			Model.SaveParameter();
			Model.SavePropertices();

			Model.videoInput.ReleaseVideoInput();

			Model.SaveConfig("Main");

			if (Model.Is2ndDeviceOpened)
			{
				Model.CloseVideo2nd();
			}

			LEDControl_Execute(0);
			LEDControl_Execute2(0);
		}
	  
		/// <summary>
		/// Copies string values from ConfigParameter into typed model properties. Any exception,
		/// such as a malformed number or a value outside the Int16 range of -32768 to 32767, stops
		/// loading at that setting. Settings after it keep their previous values, and only the
		/// exception message is shown.
		/// </summary>
		private void LoadParameter()
		{
			try
			{
				string saveFolder = Model.ConfigParameter["SaveFolder"];

				if (Model.IsFunDateDirectory)
				{
					// The timestamp folder becomes a sibling of the saved folder. For example,
					// "C:\Scans\Old" gives the parent "C:\Scans" and then
					// "C:\Scans\<yyyyMMddHHmmss>". For a root such as "C:\", GetDirectoryName
					// returns null, so the timestamp folder goes under saveFolder itself.
					string tempPath = Path.GetDirectoryName(saveFolder);
					saveFolder = Path.Combine(string.IsNullOrEmpty(tempPath) ? saveFolder : tempPath, String.Format("{0:yyyyMMddHHmmss}", DateTime.Now));
				}

				Model.SaveFolder = saveFolder;

				Model.FileHeader = Model.ConfigParameter["SaveFilename"];

				Model.SelectedFormatIndex = Convert.ToInt16(Model.ConfigParameter["SaveFormatIndex"]);

				// An index above 5 means a sub-format chosen in the format panel. The stored
				// SaveFormat keeps a leading character that Remove(0, 1) drops, so ".pdf" is shown
				// as "PDF". An empty value falls back to index 0.
				if (Model.SelectedFormatIndex > 5)
				{
					string subFormat = Model.ConfigParameter["SaveFormat"];
					if (string.IsNullOrEmpty(subFormat))
					{
						Model.SelectedFormatIndex = 0;
					}
					else
					{
						Model.SubFormat = subFormat;
						Model.SubFormatDisplayName = subFormat.Remove(0, 1).ToUpperInvariant();
					}
				}

				Model.SetDeviceFilter(Model.ConfigParameter["DeviceFilter"], Model.ConfigParameter["DeviceFilterPass"] != "0");
				Model.GrabIntervalTimer = Convert.ToInt16(Model.ConfigParameter["GrabsIntervalTimer"]);
				Model.GrabIntervalSmart = Convert.ToInt16(Model.ConfigParameter["GrabsIntervalSmart"]);
				Model.GrabsMethod = Convert.ToInt16(Model.ConfigParameter["GrabsMethod"]);
				Model.MergeMethod = Convert.ToInt16(Model.ConfigParameter["MergeMethod"]);
				Model.JpgLevel = Convert.ToInt16(Model.ConfigParameter["JpgLevel"]);

				// Most flags use != "0", so any other value, including an empty string, turns them
				// on. AG_IsBlackBoard and AR_Enabled use == "1" and are on only for an exact "1".
				Model.IsMergeChecked = (Model.ConfigParameter["MergeEnable"] != "0");

				Model.IsDeskewChecked = (Model.ConfigParameter["DeskewEnable"] != "0");
				Model.DeskewMethod = Convert.ToInt16(Model.ConfigParameter["DeskewMethod"]);
				Model.DeskewPreserveX = Convert.ToInt16(Model.ConfigParameter["DeskewPReservX"]);
				Model.DeskewPreserveY = Convert.ToInt16(Model.ConfigParameter["DeskewPReservY"]);

				Model.IsMicrChecked = (Model.ConfigParameter["MicrEnable"] != "0");
				Model.BarcodeEncoding = Convert.ToInt32(Model.ConfigParameter["BarcodeEncoding"]);
				Model.BarcodeScanMethod = Convert.ToInt16(Model.ConfigParameter["BarcodeEnable"]);

				Model.IsFillBorder = (Model.ConfigParameter["FillBorderEnable"] != "0");
				Model.IsFillHold = (Model.ConfigParameter["FillHoleEnable"] != "0");
				Model.IsHistoryExpended = (Model.ConfigParameter["HistoryExpand"] != "0");

				Model.isOcrChecked = (Model.ConfigParameter["OcrEnable"] != "0");
				Model.ocrLang = Convert.ToInt16(Model.ConfigParameter["OcrLanguage"]);

				Model.UiExpandedFlag = Convert.ToInt16(Model.ConfigParameter["UiExpandFlag"]);

				Model.SelectedIdType = Convert.ToInt16(Model.ConfigParameter["IDFormIndex"]);
				Model.IsIdReaderChecked = (Model.ConfigParameter["IdReaderChecked"] != "0");
				Model.VisionLevel = Convert.ToInt16(Model.ConfigParameter["VisionLevel"]);

				Model.IsTiffWithLzw = (Model.ConfigParameter["TiffWithLzw"] != "0");
				Model.IsThread = (Model.ConfigParameter["ThreadModel"] != "0");

				Model.WMarkContent = Model.ConfigParameter["WMarkContent"];
				// ColorConverter accepts named colors and hex forms such as "#FF0000" and throws
				// on anything else, which ends the load here.
				Model.WMarkColor = (Color)ColorConverter.ConvertFromString(Model.ConfigParameter["WMarkColor"]);
				// Watermark geometry is stored as fractions and held as whole percentages.
				// Math.Round uses banker's rounding by default, so 0.125 becomes 12.5 and then 12,
				// while 0.135 becomes 13.5 and then 14.
				Model.WMarkTop = (int)Math.Round(Convert.ToDouble(Model.ConfigParameter["WMarkTop"]) * 100);
				Model.WMarkLeft = (int)Math.Round(Convert.ToDouble(Model.ConfigParameter["WMarkLeft"]) * 100);
				Model.WMarkWidth = (int)Math.Round(Convert.ToDouble(Model.ConfigParameter["WMarkWidth"]) * 100);
				Model.WMarkHeight = (int)Math.Round(Convert.ToDouble(Model.ConfigParameter["WMarkHeight"]) * 100);
				Model.WMarkFont = Model.ConfigParameter["WMarkFont"];
				Model.WMarkSize = Convert.ToInt16(Model.ConfigParameter["WMarkSize"]);
				Model.WMarkOpacity = Convert.ToInt16(Model.ConfigParameter["WMarkOpacity"]);
				Model.WMarkAlign = Convert.ToInt16(Model.ConfigParameter["WMarkAlign"]);
				Model.WMergeAlign = Convert.ToInt16(Model.ConfigParameter["WMergeAlign"]);
				Model.WMarkImgPath = Model.ConfigParameter["WMarkImgPath"];
				Model.WMarkImgTop = (int)Math.Round(Convert.ToDouble(Model.ConfigParameter["WMarkImgTop"]) * 100);
				Model.WMarkImgLeft = (int)Math.Round(Convert.ToDouble(Model.ConfigParameter["WMarkImgLeft"]) * 100);
				Model.WMarkImgWidth = (int)Math.Round(Convert.ToDouble(Model.ConfigParameter["WMarkImgWidth"]) * 100);
				Model.WMarkImgHeight = (int)Math.Round(Convert.ToDouble(Model.ConfigParameter["WMarkImgHeight"]) * 100);
				Model.WMarkImgOpacity = Convert.ToInt16(Model.ConfigParameter["WMarkImgOpacity"]);

				Model.AG_StableLow = Convert.ToInt16(Model.ConfigParameter["AG_StableLow"]);
				Model.AG_StableHigh = Convert.ToInt16(Model.ConfigParameter["AG_StableHigh"]);
				Model.AG_CellSel = Convert.ToInt16(Model.ConfigParameter["AG_CellSel"]);
				Model.AG_CellNum = Convert.ToInt16(Model.ConfigParameter["AG_CellNum"]);
				Model.AG_CellLowB = Convert.ToInt16(Model.ConfigParameter["AG_CellLowB"]);
				Model.AG_CellLowG = Convert.ToInt16(Model.ConfigParameter["AG_CellLowG"]);
				Model.AG_IsBlackBoard = (Model.ConfigParameter["AG_IsBlackBoard"] == "1");

				Model.IsAutoRotate = (Model.ConfigParameter["AR_Enabled"] == "1");
				Model.AR_Method = Convert.ToInt16(Model.ConfigParameter["AR_Method"]);
				Model.AR_M3Amount = Convert.ToInt16(Model.ConfigParameter["AR_M3Amount"]);
				Model.AR_M2Amount = Convert.ToInt16(Model.ConfigParameter["AR_M2Amount"]);
				Model.AR_M2Resize = Convert.ToInt16(Model.ConfigParameter["AR_M2Resize"]);
				Model.AR_FirstArea = Convert.ToSingle(Model.ConfigParameter["AR_FirstArea"]);
				Model.AR_SecondArea = Convert.ToSingle(Model.ConfigParameter["AR_SecondArea"]);

				Model.SelectedCodecIndex = Convert.ToInt16(Model.ConfigParameter["CodecIndex"]);
				Model.SelectedBitRateIndex = Convert.ToInt16(Model.ConfigParameter["RecordBitRateIndex"]);
				Model.SelectedRecordFormatIndex = Convert.ToInt16(Model.ConfigParameter["RecordFormat"]);

				Model.IsCleanFinger = (Model.ConfigParameter["CleanFinger"] != "0");

				Model.IsCleanShadow = (Model.ConfigParameter["RemoveCentralLine"] != "0");
				Model.IsCorrectCurve = (Model.ConfigParameter["CorrectCurve"] != "0");
				Model.CFingerRed = Convert.ToInt16(Model.ConfigParameter["CFingerRed"]);
				Model.CFingerBlue = Convert.ToInt16(Model.ConfigParameter["CFingerBlue"]);
				Model.CFingerRange = Convert.ToInt16(Model.ConfigParameter["CFingerRange"]);
				Model.CFingerDistance = Convert.ToDouble(Model.ConfigParameter["CFingerDistance"]);
				Model.Rotate = Convert.ToInt16(Model.ConfigParameter["Rotate"]);
				Model.ColorMode = Convert.ToInt16(Model.ConfigParameter["ColorMode"]);

				Model.IsColorPreview = (Model.ConfigParameter["ColorPreview"] != "0");

				// Both calls set the same combo box, and SelectDpiY runs last. The final selection
				// is therefore the first item whose height matches DPI_Y, or item 0 if none
				// matches.
				SelectDpiX(Convert.ToSingle(Model.ConfigParameter["DPI_X"]));
				SelectDpiY(Convert.ToSingle(Model.ConfigParameter["DPI_Y"]));

				Model.BinaryRate = Convert.ToSingle(Model.ConfigParameter["BI_CreanRate"]);
				Model.BinaryLow = Convert.ToInt16(Model.ConfigParameter["BI_ThresholdLow"]);
				Model.BinaryHigh = Convert.ToInt16(Model.ConfigParameter["BI_ThresholdHigh"]);
				Model.BinaryX = Convert.ToInt16(Model.ConfigParameter["BI_ShadowX"]);
				Model.BinaryY = Convert.ToInt16(Model.ConfigParameter["BI_ShadowY"]);

				// Called once, after all five binarization values are in place, so they are
				// committed together.
				Model.CommitBinary();

				Model.IsMugshotChecked = Model.ConfigParameter["MugshotEnable"] != "0";
				Model.MugshotValue = Convert.ToInt16(Model.ConfigParameter["MugshotThreshold"]);

				if (Model.IsFunSpecialForm)
				{
					// Read only when the special-form feature is on; otherwise the model keeps its
					// current index.
					Model.SelectedFormSpIndex = Convert.ToInt16(Model.ConfigParameter["FormSpecialIndex"]);
				}

				Model.IsAccount     = Model.ConfigParameter["FTP_Account"];
				Model.IsFtpHost     = Model.ConfigParameter["FTP_Host"];
				Model.IsFtpIp       = Model.ConfigParameter["FTP_IP"];
				//LED control
				Model.IsLedIndex    = Convert.ToInt16(Model.ConfigParameter["LED_Index"]);
				Model.IsLedIndex2   = Convert.ToInt16(Model.ConfigParameter["LED_Index2"]);

				Model.IsSaveFileRule   = Convert.ToInt16(Model.ConfigParameter["SaveFileRule"]);
				Model.SaveFile = Model.ConfigParameter["SaveFile"] != "1";

				Model.IsRGBFilterChecked = (Model.ConfigParameter["RGBFilter"] != "0");
				Model.WRGBFilterColor = (Color)ColorConverter.ConvertFromString(Model.ConfigParameter["WRGBFilterColor"]);
				Model.WRGBFilterOpacity = Convert.ToInt16(Model.ConfigParameter["WRGBFilterOpacity"]);

				//SHADOW REMOVAL
				Model.IsNewBackRemovalChecked = (Model.ConfigParameter["NewBackgroundRemoval"] != "0");
				Model.SRThreshold = Convert.ToSingle(Model.ConfigParameter["NewBackgroundRemovalThreshold"]);
				Model.SRThresholdB = Convert.ToSingle(Model.ConfigParameter["NewBackgroundRemovalThreshold2"]);
				Model.IsScanBookChecked = (Model.ConfigParameter["DoScanBook"] != "0");
				Model.ScanBookMethod = Convert.ToInt16(Model.ConfigParameter["ScanBookMethod"]);
				Model.ScanBookMethodLR = (Model.ConfigParameter["ScanBookMethodLR"] != "0");
				Model.ScanBookMethodRL = (Model.ConfigParameter["ScanBookMethodRL"] != "0");
				Model.IsHoughDeskewChecked = (Model.ConfigParameter["DoHoughDeskew"] != "0");
				Model.HoughDeskewMethod = Convert.ToInt16(Model.ConfigParameter["HoughDeskewMethod"]);
				Model.HoughDeskewMethodBK = (Model.ConfigParameter["HoughDeskewMethodBK"] != "0");
				Model.HoughDeskewMethodWh = (Model.ConfigParameter["HoughDeskewMethodWh"] != "0");

				Model.SelectedLangIndex = Convert.ToInt16(Model.ConfigParameter["OcrLanguage2"]);

				Model.enhanceTemp.enhance = (Model.ConfigParameter["EH_Enable"] != "0");
				Model.enhanceTemp.hue = Convert.ToInt16(Model.ConfigParameter["EH_Hue"]);
				Model.enhanceTemp.saturate = Convert.ToInt16(Model.ConfigParameter["EH_Saturate"]);
				Model.enhanceTemp.gain = Convert.ToInt16(Model.ConfigParameter["EH_Gain"]);
				Model.enhanceTemp.contrast = Convert.ToSingle(Model.ConfigParameter["EH_Contrast"]);
				Model.enhanceTemp.gamma = Convert.ToSingle(Model.ConfigParameter["EH_Gamma"]);
				Model.enhanceTemp.sharp = Convert.ToInt16(Model.ConfigParameter["EH_Sharp"]);
				Model.enhanceTemp.sharpScale = Convert.ToSingle(Model.ConfigParameter["EH_SharpScale"]);
				Model.enhanceTemp.smooth = Convert.ToInt16(Model.ConfigParameter["EH_Smooth"]);
				Model.enhanceTemp.smoothSigma = Convert.ToSingle(Model.ConfigParameter["EH_SmoothSigma"]);

				// The field of view comes from DicPropertices, not from ConfigParameter.
				Model.FovX = Convert.ToSingle(Model.DicPropertices["FOV_X"]);
				Model.FovY = Convert.ToSingle(Model.DicPropertices["FOV_Y"]);

				Model.balanceTemp.autoWhiteBalance = (Model.ConfigParameter["EH_AutoWhiteBalance"] != "1");
				Model.balanceTemp.red = Convert.ToInt16(Model.ConfigParameter["EH_Red"]);
				Model.balanceTemp.blue = Convert.ToInt16(Model.ConfigParameter["EH_Blue"]);
				Model.balanceTemp.green = Convert.ToInt16(Model.ConfigParameter["EH_Green"]);

			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
		}

		/// <summary>
		/// Picks the capture devices by their VidPid as saved in config, then starts the web
		/// service if that feature is on.
		/// </summary>
		private void FlowControl()
		{
			string device3rd;

			{
				string device1st = Model.ConfigParameter["Device1st"];
				string device2nd = Model.ConfigParameter["Device2nd"];
				device3rd = Model.ConfigParameter["Device3rd"];

				// In two-device mode, the first slot selects the main device and falls back to
				// index 0. The second slot opens a second stream in winFormHost2 only if a
				// matching device is present.
				if (Model.IsFun2ndDevice)
				{
					DeviceInfo info1st = Model.DeviceList.FirstOrDefault(d => d.VidPid == device1st);
					DeviceInfo info2nd = Model.DeviceList.FirstOrDefault(d => d.VidPid == device2nd);

					if (info1st != null)
					{
						Model.SelectedDeviceInfo = info1st;
					}
					else
					{
						Model.SelectedDeviceIndex = 0;
					}

					if (info2nd != null)
					{
						VideoInputHost playerHost = new VideoInputHost();
						winFormHost2.Child = playerHost;
						Model.OpenVideo2nd(playerHost.Handle, info2nd.Index);
					}
				}
				else
				{
					string[] devicePriority = {device1st, device2nd, device3rd};
					// FirstOrDefault walks DeviceList in its own order. The chosen device is the
					// earliest listed one whose VidPid matches any of the three saved values,
					// whichever slot that value came from.
					DeviceInfo targetDevice = Model.DeviceList.FirstOrDefault(d => devicePriority.Contains(d.VidPid));

					if (targetDevice != null)
					{
						Model.SelectedDeviceInfo = targetDevice;
					}
					else
					{
						Model.SelectedDeviceIndex = 0;
					}
				}
			}

			if (Model.IsFunWebService)
			{
				Model.InitializeWebService();
			}
			
		}

		/// <summary>
		/// Saves the current FOV and DPI before the panel opens, so that cancelling can undo slider
		/// edits bound to the model.
		/// </summary>
		private void btnSetDpi_Click(object sender, RoutedEventArgs e)
		{
			fovXtemp = Model.FovX;
			fovYtemp = Model.FovY;
			dpiTemp = Model.CurrentDpi;

			(this.Resources["showDpi"] as Storyboard).Begin();
		}

		void btnDpiOk_Click(object sender, RoutedEventArgs e)
		{
			// Order matters: the FOV is sent first, so GetDeviceDPI reports the DPI for it. The
			// model's CurrentDpi is then applied to grabbed images.
			Model.videoInput.SetDeviceFOV(Model.FovX, Model.FovY);

			Model.DefaultDpi = Model.videoInput.GetDeviceDPI();

			Model.videoInput.SetGrabbedDPI(Model.CurrentDpi);

			(this.Resources["hideDpi"] as Storyboard).Begin();
		}

		/// <summary>
		/// Restores the snapshot values in the model and reselects the DPI item by width only.
		/// Nothing is sent to the device here.
		/// </summary>
		void btnDpiCancel_Click(object sender, RoutedEventArgs e)
		{
			Model.FovX = fovXtemp;
			Model.FovY = fovYtemp;

			SelectDpiX(dpiTemp.Width);

			(this.Resources["hideDpi"] as Storyboard).Begin();
		}

		void btnDpiDefault_Click(object sender, RoutedEventArgs e)
		{
			// Resets to the model's default FOV, recomputes the device DPI and makes it both the
			// default and the current grab DPI.
			Model.FovX = Model.DefaultFovX;
			Model.FovY = Model.DefaultFovY;

			Model.videoInput.SetDeviceFOV(Model.FovX, Model.FovY);

			Model.DefaultDpi = Model.videoInput.GetDeviceDPI();
			Model.CurrentDpi = Model.DefaultDpi;
			Model.videoInput.SetGrabbedDPI(Model.CurrentDpi);
		}

		/// <summary>
		/// 출력 파일사이즈를 100K 이하로 제한
		/// JPEG 품질 = 30
		/// </summary>
		void btnLimit100k_Click(object sender, RoutedEventArgs e)
		{
			// Does nothing while either FOV axis is zero. Otherwise it sets JPEG quality 30 and
			// CustomDpi, then shows both values with the DPI width to two decimals.
			if (Model.FovX == 0 || Model.FovY == 0) return;
			Model.JpgLevel = 30;
			Model.CurrentDpi = Model.CustomDpi;
			Model.videoInput.SetGrabbedDPI(Model.CurrentDpi);
			Model.winTip.ShowMessage(string.Format("JPG level = {0}, DPI = {1:0.00}", Model.JpgLevel, Model.CustomDpi.Width));
		}

		private void formatSelected_Click(object sender, RoutedEventArgs e)
		{
			// The radio button's Content is the display name and its Tag is the extension. Index 6
			// marks a sub-format, which LoadParameter recognizes as any index above 5.
			string subDisplayName = (sender as RadioButton).Content.ToString();

			string subFormat = (sender as RadioButton).Tag as string;

			Model.SubFormat = subFormat;
			Model.SubFormatDisplayName = subDisplayName;
			Model.SelectedFormatIndex = 6;

			(this.Resources["hideFormat"] as Storyboard).Begin();
		}

		void btnFormatCancel_Click(object sender, RoutedEventArgs e)
		{
			// Cancelling the sub-format picker falls back to the first format.
			Model.SelectedFormatIndex = 0;

			(this.Resources["hideFormat"] as Storyboard).Begin();
		}

		void sldSrcRect_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			//fovMaxX, fovMaxY 최초 원본값 획득

			if (e.OldValue == 1.0)
			{
				fovMaxX = Model.FovX;
				fovMaxY = Model.FovY;
			}

			Rect srcRect;

			if (e.NewValue != 1.0)
			{
				if (Model.Version == 6)
				{
					// Version 6 uses a fixed crop of full width and 15/16 height, whatever the
					// slider value.
					srcRect = new Rect(0, 0, 1, 15.0 / 16.0);

					Model.FovX = (float)(fovMaxX * srcRect.Width);
					Model.FovY = (float)(fovMaxY * srcRect.Height);
				}
				else
				{
					// The crop grows linearly from an 8.6 by 5.4 base in the model's FOV units, is
					// divided by the full FOV to become a fraction, is centered, and is clipped to
					// the unit square. For example, with a full FOV of 30×20 and a value of 0.5,
					// the crop is 19.1×13.2, or 0.637×0.66. It is offset by 0.182 and 0.17, and
					// the new FOV is 19.1×13.2.
					double dMarginX = e.NewValue * 21.0;
					double dMarginY = e.NewValue * 15.60;

					srcRect = new Rect(0, 0, 8.6 + dMarginX, 5.4 + dMarginY);

					// A zero full FOV leaves the rectangle unscaled, which avoids dividing by
					// zero.
					srcRect.Scale(fovMaxX > 0 ? 1.0 / fovMaxX : 1, fovMaxY > 0 ? 1.0 / fovMaxY : 1);
					srcRect.Offset(srcRect.Width > 1 ? 0 : (1 - srcRect.Width) / 2, srcRect.Height > 1 ? 0 : (1 - srcRect.Height) / 2);
					srcRect.Intersect(new Rect(0, 0, 1, 1));

					Model.FovX = (float)(fovMaxX * srcRect.Width);
					Model.FovY = (float)(fovMaxY * srcRect.Height);
				}
			}
			else
			{
				Model.FovX = fovMaxX;
				Model.FovY = fovMaxY;
				srcRect = new Rect(0, 0, 1, 1);
			}

			// The source rect and FOV go to the device before its DPI is read back, so DefaultDpi
			// matches the new crop.
			Model.videoInput.SetDeviceSrcRect(srcRect);

			Model.videoInput.SetDeviceFOV(Model.FovX, Model.FovY);

			Model.DefaultDpi = Model.videoInput.GetDeviceDPI();

			Model.videoInput.SetGrabbedDPI(Model.CurrentDpi);


			Size sizePixel = Model.videoInput.GetDeviceFormat();

			// Pixel resolution is the device frame size times the crop fraction, rounded down, so
			// 1920 × 0.637 gives 1222.
			Model.ResolutionX = (int)Math.Floor(sizePixel.Width * srcRect.Width);
			Model.ResolutionY = (int)Math.Floor(sizePixel.Height * srcRect.Height);
		}

		private void btnAutoGrabSet_Click(object sender, RoutedEventArgs e)
		{
			// Each settings button opens the same advanced window on a different page: 1 here, 0
			// for auto-rotate and 2 for recording.
			Model.SelectedAdvancedPage = 1;
			winAdvanced.Show();
		}

		private void btnAutoRotateSet_Click(object sender, RoutedEventArgs e)
		{
			Model.SelectedAdvancedPage = 0;
			winAdvanced.Show();
		}

		private void btnRecordSet_Click(object sender, RoutedEventArgs e)
		{
			Model.SelectedAdvancedPage = 2;
			winAdvanced.Show();
		}

		/// <summary>
		/// Binarization values are committed when a key is released or mouse capture ends, not on
		/// every value change while dragging.
		/// </summary>
		void setAdaptiveBinarize_KeyUp(object sender, KeyEventArgs e)
		{
			Model.CommitBinary();
		}

		void setAdaptiveBinarize_LostMouseCapture(object sender, MouseEventArgs e)
		{
			Model.CommitBinary();
		}

		void btnBinaryDefault_Click(object sender, RoutedEventArgs e)
		{
			Model.SetBinaryDefault();
		}

		/// <summary>
		/// BinaryLeave runs before the panel hides, whereas btnExitBinary_Click only hides the
		/// panel.
		/// </summary>
		void btnBinaryCancel_Click(object sender, RoutedEventArgs e)
		{
			Model.BinaryLeave();

			(this.Resources["hideBinary"] as Storyboard).Begin();
		}

		void btnExitBinary_Click(object sender, RoutedEventArgs e)
		{
			(this.Resources["hideBinary"] as Storyboard).Begin();
		}

		void btnEnterBinary_Click(object sender, RoutedEventArgs e)
		{
			// BinaryEnter runs before the panel is shown.
			Model.BinaryEnter();

			(this.Resources["showBinary"] as Storyboard).Begin();
		}

		void btnMergeCancel_Click(object sender, RoutedEventArgs e)
		{
			(this.Resources["hideMerge"] as Storyboard).Begin();
		}
		void btnExitMerge_Click(object sender, RoutedEventArgs e)
		{
			(this.Resources["hideMerge"] as Storyboard).Begin();
		}
		void btnEnterMerge_Click(object sender, RoutedEventArgs e)
		{
			(this.Resources["showMerge"] as Storyboard).Begin();
		}

		void enhance_LostMouseCapture(object sender, MouseEventArgs e)
		{
			Model.CommitEnhance();
		}

		void enhance_KeyUp(object sender, KeyEventArgs e)
		{
			Model.CommitEnhance();
		}

		/// <summary>
		/// Restores the enhancement and property defaults and also resets both shadow-removal
		/// thresholds, to 0.9 and 0.0.
		/// </summary>
		void btnEhDefault_Click(object sender, RoutedEventArgs e)
		{
			Model.SetDefaultEnhance();
			Model.SetDefaultProperty();

			Model.SRThreshold = 0.9f;
			Model.SRThresholdB = 0.0f;
		}

		void sldExposure_LostMouseCapture(object sender, MouseEventArgs e)
		{
			// The exposure level goes to the device only when the interaction ends, not on each
			// step of the slider.
			Model.videoInput.SetDeviceExposureLevel(Model.ExpLevel);
		}

		void sldExposure_KeyUp(object sender, KeyEventArgs e)
		{
			Model.videoInput.SetDeviceExposureLevel(Model.ExpLevel);
		}

		/// <summary>
		/// Same commit-on-release pattern for the first shadow-removal threshold; the B handlers
		/// below do the same for the second.
		/// </summary>
		void sldNewShadowRemoval_LostMouseCapture(object sender, MouseEventArgs e)
		{
			Model.CommitSRThreshold();
		}

		void newShadowRemoval_KeyUp(object sender, KeyEventArgs e)
		{
			Model.CommitSRThreshold();
		}

		void sldNewShadowRemoval_LostMouseCaptureB(object sender, MouseEventArgs e)
		{
			Model.CommitSRThresholdB();
		}

		void newShadowRemoval_KeyUpB(object sender, KeyEventArgs e)
		{
			Model.CommitSRThresholdB();
		}

		void cbxFormat_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// Selecting entry 7 opens the sub-format picker, and a choice there sets the index to
			// 6 through formatSelected_Click.
			if (Model.SelectedFormatIndex == 7)
			{
				(this.Resources["showFormat"] as Storyboard).Begin();
			}
		}

		void btnExpandAll_Click(object sender, RoutedEventArgs e)
		{
			Model.ExpandUi(true);
		}

		void btnUnexpandAll_Click(object sender, RoutedEventArgs e)
		{
			Model.ExpandUi(false);
		}

		/// <summary>
		/// Each item's Tag must be a Size, or the cast throws. The first item whose width is within
		/// 0.001 of x is selected, so 300.0004 matches 300. If none matches, item 0 is selected.
		/// </summary>
		public void SelectDpiX(double x)
		{
            foreach (ComboBoxItem item in cbDpi.Items)
            {
				Size v = (Size)item.Tag;

				if (Math.Abs(v.Width - x) < 0.001)
				{
					cbDpi.SelectedItem = item;
					return;
				}
			}

			cbDpi.SelectedIndex = 0;
		}

		/// <summary>
		/// Same as SelectDpiX but matches on the height.
		/// </summary>
		public void SelectDpiY(double y)
		{
            foreach (ComboBoxItem item in cbDpi.Items)
			{
				Size v = (Size)item.Tag;

				if (Math.Abs(v.Height - y) < 0.001)
				{
					cbDpi.SelectedItem = item;
					return;
				}
			}

			cbDpi.SelectedIndex = 0;
		}

		void btnSetColor_Click(object sender, RoutedEventArgs e)
		{
			IntPtr handle = (new WindowInteropHelper(this)).Handle;

			// The color is packed with red in the low byte and blue in bits 16 to 23, the Win32
			// COLORREF layout. R=0x12, G=0x34, B=0x56 gives 0x563412, and the returned value is
			// unpacked the same way.
			int v = Model.videoInput.ShowColorDialog(handle, ((Model.WRGBFilterColor.B & 0xFF) << 16) |
																  ((Model.WRGBFilterColor.G & 0xFF) << 8) |
																  (Model.WRGBFilterColor.R & 0xFF), false);
			int b = (v >> 16) & 0xFF;
			int g = (v >> 8) & 0xFF;
			int r = (v >> 0) & 0xFF;

			Model.WRGBFilterColor = System.Windows.Media.Color.FromRgb((byte)r, (byte)g, (byte)b);
		}

		void OnOpacityKeyDown(object sender, KeyEventArgs e)
		{
			// Applies only when Enter is pressed and the text parses as a short. Other text,
			// including values beyond the short range, is ignored.
			if (e.Key == Key.Return && Int16.TryParse((sender as TextBox).Text, out short opacity))
			{
				Model.WRGBFilterOpacity = opacity;
			}
		}

        /// <summary>
        /// Message 1369 passes lParam to DoGrabsEvent. Message 1371 acts only for the two listed
        /// DeviceType values: with merge on and an active cDialog it clicks that dialog's button,
        /// and otherwise it takes the next picture. It always returns zero and never sets handled,
        /// so WPF still processes every message.
        /// </summary>
        private IntPtr HandleMessages(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
		{
			switch (msg)
			{
				case 1369:
					Model.DoGrabsEvent(lParam);
					break;
				case 1371:
					if (Model.videoInput.DeviceType.Equals("1a3c010d") ||
						Model.videoInput.DeviceType.Equals("1a3c440d"))
					{
						if (Model.IsMergeChecked)
						{
							if (Model.cDialog != null)
							{
								if (Model.cDialog.IsActive)
								{
									Model.cDialog.Button_Click(null, null);
								}
								else
								{
									Model.TakeNextPicture();
								}
							}
							else
							{
								Model.TakeNextPicture();
							}
							
						}
						else
						{
							Model.TakeNextPicture();
						}
						
					}
					break;
			}
			return (IntPtr.Zero);
		}

		void LEDControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// SelectedIndex is -1 when nothing is selected, and that value is passed on unchanged.
			LEDControl_Execute((e.Source as ComboBox).SelectedIndex);
		}

		void LEDControl_SelectionChanged2(object sender, SelectionChangedEventArgs e)
		{
			LEDControl_Execute2((e.Source as ComboBox).SelectedIndex);
		}

		void LEDControl_Execute(int index)
		{
			try
			{
				// IsLEDControl follows the device call's result and becomes false if the call
				// throws.
				Model.IsLEDControl = Model.videoInput.SetDeviceSensorGPIOLight(index) != false;
			}
			catch
			{
				Model.IsLEDControl = false;
			}            
		}

		void LEDControl_Execute2(int index)
		{
			try
			{
				// Only a failure changes IsLEDControl2, which becomes false; success leaves it as
				// it was.
				Model.videoInput.SetDeviceLEDControl(index);
			}
			catch
			{
				Model.IsLEDControl2 = false;
			}
		}

		void FileHeader_TextChanged(object sender, TextChangedEventArgs e)
		{
			// Any edit to the file header restarts file numbering at 0.
			Model.FileIndex = 0;
		}
	}
}
