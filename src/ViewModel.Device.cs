/*
 * Exposes the camera settings of the view model as bindable properties and passes each change on
 * to videoInput. The settings cover the watermark, recording, resolution and field of view, ruler
 * overlays, the color filter and color modes, and rotation. The actions on saved photos are
 * rotating, merging and barcode capture. Most setters store a backing field, call videoInput, then
 * raise OnPropertyChanged for the property and for the derived properties that read the same
 * field. FOV and DPI are kept in step by one recurring sequence: SetDeviceFOV, then GetDeviceDPI
 * into DefaultDpi, then SetGrabbedDPI with CurrentDpi. Scan book, Hough deskew and FOV measurement
 * switch each other off through their setters, so the order of assignments inside those setters
 * matters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Media.Imaging;
using System.IO;
using System.Timers;
using System.Threading;

namespace DaltaTix
{
	using Color = System.Windows.Media.Color;

	public partial class ViewModel : ViewModelBase
	{
		#region Watermark

		/// <summary>
		/// The size is stored in wMarkImgRect and the getter truncates it to int. Values outside
		/// 0–100 are ignored, and no change is raised for them.
		/// </summary>
		public int WMarkImgHeight
		{
			get
			{
				return (int)wMarkImgRect.Height;
			}
			set
			{
				if (value < 0 || value > 100)
					return;

				wMarkImgRect.Height = value;
				OnPropertyChanged("WMarkImgHeight");
			}
		}

		/// <summary>
		/// Same 0–100 rule as the height: out-of-range widths are dropped without notification.
		/// </summary>
		public int WMarkImgWidth
		{
			get
			{
				return (int)wMarkImgRect.Width;
			}
			set
			{
				if (value < 0 || value > 100)
					return;

				wMarkImgRect.Width = value;
				OnPropertyChanged("WMarkImgWidth");
			}
		}

		/// <summary>
		/// 設定即時影像的浮水印
		/// </summary>
		public void SetDeviceWatermark()
		{
			// The text settings are pushed first and the image settings second, and only then is
			// the enable flag decided.
			SetDeviceWatermark(WMarkContent, WMarkFont, WMarkRectRatio, WMarkSize, WMarkColor, WMarkOpacity);
			SetDeviceWatermarkImage(wMarkImgPath, WMarkImgRectRatio, wMarkImgOpacity);

			// The watermark is enabled when there is text, or when the image path names an
			// existing file. Otherwise it is disabled, even though both sets of settings were
			// still sent.
			bool state = !string.IsNullOrEmpty(WMarkContent) || (!string.IsNullOrEmpty(wMarkImgPath) && File.Exists(wMarkImgPath));
			videoInput.WatermarkEnable = state;
		}

		/// <summary>
		/// 浮水印相關設定
		/// 字串, 字型, 位置, 文字大小, 顏色, 透明度
		/// </summary>
		/// <param name="rect"></param>
		/// <param name="opacity">0~100</param>
		public void SetDeviceWatermark(string content, string fontName, Rect rect, int fontSize, Color color, int opacity)
		{
			// Opacity 0–100 is mapped to 0–255 and truncated. For example, 50 gives 127.5, which
			// becomes 127, and 100 gives 255.
			int alpha = (int)(((double)opacity / 100) * 255);

			// The color is packed with red in the low byte, then green, then blue. R=255, G=128,
			// B=0 gives 255 + 128*256 = 33023. Alpha is not part of col and is passed separately.
			int col = color.R;
			col = col + (color.G * 256);
			col = col + (color.B * 256 * 256);

			videoInput.SetDeviceWatermark(content, fontName, rect, (float)fontSize, col, alpha);
		}

		/// <summary>
		/// 浮水印圖檔相關設定
		/// 圖檔位置, 位置, 透明度
		/// </summary>
		/// <param name="filename"></param>
		/// <param name="rect"></param>
		/// <param name="opacity">0~100</param>
		public void SetDeviceWatermarkImage(string filename, Rect rect, int opacity)
		{
			// Uses the same 0–100 to 0–255 mapping as the text watermark, so 40 becomes 102.
			int alpha = (int)(((double)opacity / 100) * 255);
			videoInput.SetDeviceWatermarkImage(filename, rect, alpha);
		}

		#endregion

		#region Record

		/// <summary>
		/// 開始錄影
		/// </summary>
		public bool IsRecorded
		{
			get
			{
				return isRecorded;
			}
			set
			{
				// If the camera is not open, the request is dropped entirely: isRecorded keeps its
				// old value and nothing is raised.
				if (!videoInput.IsCamOpened)
					return;

				// The flag is stored before the folder check so that the failure path below can
				// reset it.
				isRecorded = value;

				if (isRecorded)
				{
					// 檢查是否存在儲存資料夾路徑
					if (!Directory.Exists(SaveFolder))
					{
						try
						{
							// If the folder cannot be created, the error is shown and recording is
							// cancelled. The return skips every notification and leaves
							// isResolutionEnabled untouched.
							Directory.CreateDirectory(SaveFolder);
						}
						catch (Exception ex)
						{
							MessageBox.Show(ex.Message);
							isRecorded = false;
							return;
						}
					}

					#region 產生錄影的檔名
					string filename;

					// Every branch gets the file name the same way and differs only in the codec
					// sent. For .mp4 with the Xvid entry selected, a fixed encoder name is sent
					// instead of the selected one.
					if (SelectedRecordFormat.Equals(".mp4"))
					{
						if (SelectedCodec.Equals("Xvid MPEG-4 Codec"))
						{
							filename = GetNextFilename(SelectedRecordFormat);
							videoInput.SetDeviceRecordCodec("MONOGRAM x264 Encoder");
						}
						else
						{
							filename = GetNextFilename(SelectedRecordFormat);
							videoInput.SetDeviceRecordCodec(SelectedCodec);

						}
					}
					else
					{
						filename = GetNextFilename(SelectedRecordFormat);
						videoInput.SetDeviceRecordCodec(SelectedCodec);
					}
					#endregion

					// Codec and bitrate are both pushed before StartDeviceRecord receives the file
					// name. A bitrate of 0 is sent when no bitrate option is selected.
					videoInput.SetDeviceRecordBitrate(SelectedBitRate);
					videoInput.StartDeviceRecord(filename);
					// 初始化計時
					recordStartTime = DateTime.Now;
					OnPropertyChanged("RecordTime");
					recordTimer.Start();
				}
				else
				{
					// StopDeviceRecord returns the path it wrote. The saved tip appears only if
					// that file exists, but the timer is stopped in either case.
					string filename = videoInput.StopDeviceRecord();

					if (File.Exists(filename))
					{
						winTip.ShowMessage(
							string.Format("{0} {1}\n{2}", STRING_Record, STRING_SaveComplete, filename));
					}
					recordTimer.Stop();
				}

				// Resolution selection is disabled for as long as recording is on, and is
				// re-enabled when it stops.
				isResolutionEnabled = !isRecorded;
				OnPropertyChanged("IsRecorded");
				OnPropertyChanged("RecordState");
				OnPropertyChanged("IsResolutionEnabled");
			}
		}

		public string RecordState
		{
			get
			{
				// Start | Stop
				if (!isRecorded)
					return STRING_Start;
				else
					return STRING_Stop;
			}
		}

		public string RecordTime
		{
			get
			{
				// The elapsed time is computed fresh on every read from recordStartTime. The hh
				// format is the TimeSpan hours component, so whole days are not shown: 25 h 3 min
				// reads 01:03:00.
				return DateTime.Now.Subtract(recordStartTime).ToString(@"hh':'mm':'ss");
			}
		}

		/// <summary>
		/// 錄影檔的副檔名清單
		/// </summary>
		public string[] RecordFormatList
		{
			get
			{
				return recordFormatList;
			}
			set
			{
				recordFormatList = value;
				OnPropertyChanged("RecordFormatList");
			}
		}

		/// <summary>
		/// 錄影檔的副檔名的選定索引
		/// </summary>
		public int SelectedRecordFormatIndex
		{
			get
			{
				return selectedRecordFormatIndex;
			}
			set
			{
				// Raising SelectedRecordFormat makes bindings re-read the extension string. The
				// index itself is not range-checked here.
				selectedRecordFormatIndex = value;
				// 切換副檔名
				OnPropertyChanged("SelectedRecordFormatIndex");
				// 切換編解碼器清單
				OnPropertyChanged("SelectedRecordFormat");
			}
		}

		/// <summary>
		/// 錄影檔的副檔名的選定字串
		/// </summary>
		public string SelectedRecordFormat
		{
			get
			{
				// ex. .avi | .mp4 | .mpg
				if (selectedRecordFormatIndex >= 0)
					return recordFormatList[selectedRecordFormatIndex];
				else
					return string.Empty;
			}
		}

		/// <summary>
		/// 編解碼器的字串陣列
		/// </summary>
		public string[] CodecList
		{
			get
			{
				return codecList;
			}
			set
			{
				codecList = value;
				OnPropertyChanged("CodecList");
			}
		}

		/// <summary>
		/// 編解碼器的選定索引
		/// </summary>
		public int SelectedCodecIndex
		{
			get
			{
				return selectedCodecIndex;
			}
			set
			{
				// IsBitRateEnabled is also raised here, because it depends only on the codec
				// index.
				selectedCodecIndex = value;
				OnPropertyChanged("SelectedCodecIndex");
				OnPropertyChanged("SelectedCodec");

				OnPropertyChanged("IsBitRateEnabled");
			}
		}

		/// <summary>
		/// 編解碼器的選定字串
		/// </summary>
		public string SelectedCodec
		{
			get
			{
				if (selectedCodecIndex >= 0)
					return codecList[selectedCodecIndex];
				else
					return string.Empty;
			}
		}

		/// <summary>
		/// 編碼率的選定索引
		/// </summary>
		public int SelectedBitRateIndex
		{
			get
			{
				return selectedBitRateIndex;
			}
			set
			{
				selectedBitRateIndex = value;
				OnPropertyChanged("SelectedBitRateIndex");
			}
		}

		/// <summary>
		/// 編碼率的選定整數(kb/s)
		/// </summary>
		public int SelectedBitRate
		{
			get
			{
				// Returns 0 when nothing is selected, and IsRecorded passes that value straight to
				// SetDeviceRecordBitrate.
				if (selectedBitRateIndex >= 0)
					return bitRateOptions[selectedBitRateIndex].BitRate;
				else
					return 0;
			}
		}

		public BitRateOption[] BitRateOptions
		{
			get
			{
				return bitRateOptions;
			}
			set
			{
				bitRateOptions = value;
				OnPropertyChanged("BitRateOptions");
			}
		}

        public bool IsBitRateEnabled
        {
            get
            {
                // Only codec index 0 disables the bitrate choice; an index of -1 still counts as
                // enabled.
                return !(selectedCodecIndex == 0);
            }
        }

		private void recordTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
			// Each tick only raises RecordTime; its getter recomputes the elapsed time.
			OnPropertyChanged("RecordTime");
		}

		#endregion

		#region Resolution

		/// <summary>
		/// 自訂變焦聚焦
		/// </summary>
		public double DeviceZoomValue
		{
			get
			{
				return deviceZoomValue;
			}
			set
			{
				deviceZoomValue = value;
				OnPropertyChanged("DeviceZoomValue");
			}
		}

		/// <summary>
		/// 解析度
		/// </summary>
		public int ResolutionX
		{
			get
			{
				return resolutionX;
			}
			set
			{
				resolutionX = value;
				OnPropertyChanged("ResolutionX");
			}
		}

		/// <summary>
		/// 解析度
		/// </summary>
		public int ResolutionY
		{
			get
			{
				return resolutionY;
			}
			set
			{
				resolutionY = value;
				OnPropertyChanged("ResolutionY");
			}
		}

		/// <summary>
		/// 解析度的字串陣列
		/// </summary>
		public List<string> ResolutionList
		{
			get
			{
				return resolutionList;
			}
			set
			{
				resolutionList = value;
				OnPropertyChanged("ResolutionList");
			}
		}

		/// <summary>
		/// 選到的解析度
		/// </summary>
		public int SelectedResolutionIndex
		{
			get
			{
				return selectedResolutionIndex;
			}
			set
			{
				selectedResolutionIndex = value;
				// ChangeResolution runs before the notifications. By the time bindings refresh,
				// the device has already switched and ResolutionX/Y hold the new format size.
				ChangeResolution();
				OnPropertyChanged("SelectedResolutionIndex");
				OnPropertyChanged("SelectedResolutionName");
			}
		}

		/// <summary>
		/// 選到的解析度名稱
		/// </summary>
		public string SelectedResolutionName
		{
			get
			{
				// -1 gives an empty name; otherwise the index is read from resolutionList.
				if (selectedResolutionIndex < 0)
					return string.Empty;
				else
					return resolutionList[selectedResolutionIndex];
			}
		}

		/// <summary>
		/// 預設影像解析度
		/// </summary>
		public Size DefaultDpi
		{
			get
			{
				return defaultDpi;
			}
			set
			{
				// The flag records whether CurrentDpi was following the default. If it was, the
				// assignment below makes it follow the new default; a custom CurrentDpi is kept.
				// Size is a struct, so currentDpi receives a copy of the values.
				bool flag = currentDpi == defaultDpi;
				defaultDpi.Width = value.Width;
				defaultDpi.Height = value.Height;

				if (flag == true)
					currentDpi = defaultDpi;

				// DPI
				OnPropertyChanged("DefaultDpi");
				// CurrentDpi is raised even when it did not change.
				OnPropertyChanged("CurrentDpi");
			}
		}

		/// <summary>
		/// 自訂影像解析度
		/// </summary>
		public Size CustomDpi
		{
			get
			{
				return customDpi;
			}
		}

		/// <summary>
		/// 目前影像解析度
		/// </summary>
		public Size CurrentDpi
		{
			get
			{
				return currentDpi;
			}
			set
			{
				currentDpi = value;
				OnPropertyChanged("CurrentDpi");
			}
		}

		/// <summary>
		/// X軸視野值
		/// </summary>
		public float FovX
		{
			get
			{
				return fovX;
			}
			set
			{
				fovX = value;
				OnPropertyChanged("FovX");
			}
		}

		/// <summary>
		/// Y軸視野值
		/// </summary>
		public float FovY
		{
			get
			{
				return fovY;
			}
			set
			{
				fovY = value;
				OnPropertyChanged("FovY");
			}
		}

		/// <summary>
		/// 視野大小
		/// </summary>
		public int VisionSize
		{
			get
			{
				return visionSize;
			}
			set
			{
				// When the current size is 0, the current FOV is saved into fovMaxX/Y before
				// switching. Cases 1 and 2 overwrite these with their default FOVs, and case 0
				// restores FovX/FovY from them.
				if (visionSize == 0)
				{
					fovMaxX = FovX;
					fovMaxY = FovY;
				}

				visionSize = value;

				switch (visionSize)
				{
					case 0:
						// The unit rectangle selects the whole frame in normalized coordinates.
						videoInput.SetDeviceSrcRect(new Rect(0, 0, 1, 1));
						FovX = fovMaxX;
						FovY = fovMaxY;
						break;
					case 1:
						fovMaxX = DefaultFovX;
						fovMaxY = DefaultFovY;
						// Scaling the A4 size by 1/fovMax turns it into a fraction of the full
						// view. For example, with FOVA4 at 300 x 210 and fovMax at 400 x 300, the
						// rect is 0.75 x 0.7 and is offset by 0.125 and 0.15 to center it. FovX
						// then becomes 300 and FovY 210. When fovMax is 0 or less, a factor of 1
						// is used instead.
						Rect rcA = new Rect(new Point(0, 0), FOVA4);
						rcA.Scale(fovMaxX > 0 ? 1 / fovMaxX : 1, fovMaxY > 0 ? 1 / fovMaxY : 1);
						rcA.Offset((rcA.Width > 1f) ? 0 : (1 - rcA.Width) / 2, (rcA.Height > 1f) ? 0 : (1 - rcA.Height) / 2);
						// If the area is larger than the full view, for example 1.2 wide, it gets
						// no offset and is clipped to 1. FovX then equals fovMaxX.
						rcA.Intersect(new Rect(0, 0, 1, 1));
						videoInput.SetDeviceSrcRect(rcA);
						FovX = (float)(fovMaxX * rcA.Width);
						FovY = (float)(fovMaxY * rcA.Height);
						break;
					case 2:
						fovMaxX = Default2FovX;
						fovMaxY = Default2FovY;
						// The A3 case uses the same scaling, but its vertical offset is 1 -
						// height. The area is therefore centered horizontally but sits against the
						// bottom edge: a height of 0.8 starts at y 0.2.
						Rect rcB = new Rect(new Point(0, 0), FOVA3);
						rcB.Scale(fovMaxX > 0 ? 1 / fovMaxX : 1, fovMaxY > 0 ? 1 / fovMaxY : 1);
						rcB.Offset((rcB.Width > 1f) ? 0 : (1 - rcB.Width) / 2, (rcB.Height > 1f) ? 0 : 1 - rcB.Height);
						rcB.Intersect(new Rect(0, 0, 1, 1));
						videoInput.SetDeviceSrcRect(rcB);
						FovX = (float)(fovMaxX * rcB.Width);
						FovY = (float)(fovMaxY * rcB.Height);
						break;
				}

				// Whichever case ran, the resulting FOV is sent to the device and the DPI is read
				// back in the same order used by ChangeResolution and the ruler toggles.
				videoInput.SetDeviceFOV(FovX, FovY);
				DefaultDpi = videoInput.GetDeviceDPI();
				videoInput.SetGrabbedDPI(CurrentDpi);

				OnPropertyChanged("VisionSize");
				OnPropertyChanged("IsVisionMax");
				OnPropertyChanged("IsVisionA4");
				OnPropertyChanged("IsVisionA3");
			}
		}

		/// <summary>
		/// 最大視野
		/// </summary>
		public bool IsVisionMax
		{
			get
			{
				return visionSize == 0;
			}
			set
			{
				// Assigning false does nothing; only true changes VisionSize, as with the A4 and
				// A3 flags.
				if (value)
					VisionSize = 0;
			}
		}

		/// <summary>
		/// A4視野
		/// </summary>
		public bool IsVisionA4
		{
			get
			{
				return visionSize == 1;
			}
			set
			{
				if (value)
					VisionSize = 1;
			}
		}

		/// <summary>
		/// A3視野
		/// </summary>
		public bool IsVisionA3
		{
			get
			{
				return visionSize == 2;
			}
			set
			{
				if (value)
					VisionSize = 2;
			}
		}

		/// <summary>
		/// 影像擷取設定
		/// </summary>
		public int TestControl
		{
			get
			{
				return testControl;
			}
			set
			{
				testControl = value;
				// This writes the same videoInput.Rotate as Rotate does, but each property keeps
				// its own backing field. The device holds whichever value was set last.
				videoInput.Rotate = testControl;
				OnPropertyChanged("TestControl");
				OnPropertyChanged("IsTestControl0");
				OnPropertyChanged("IsTestControl1");
				OnPropertyChanged("IsTestControl2");
			}
		}

		public bool IsTestControl0
		{
			get
			{
				return testControl == 0;
			}
			set
			{
				if (value)
					TestControl = 0;
			}
		}

		public bool IsTestControl1
		{
			get
			{
				return testControl == 90;
			}
			set
			{
				if (value)
					TestControl = 90;
			}
		}

		public bool IsTestControl2
		{
			get
			{
				return testControl == 180;
			}
			set
			{
				if (value)
					TestControl = 180;
			}
		}

		/// <summary>
		/// 切換機種時更新解析度的列表
		/// </summary>
		public void CreateResolutionList()
		{
            #region 每項機種的比例校正
            // The device type strings select fixed format-scale factors, which are applied before
            // the format names are read. For one type the factors also depend on version.
            if (videoInput.DeviceType.Equals("1a3c8000") || videoInput.DeviceType.Equals("1a3c4400") || videoInput.DeviceType.Equals("1a3c4800"))
            {
                float scaleX = 1.1464461f;
                float scaleY = 1.1462418f;
                videoInput.SetDeviceFormatScale(scaleX, scaleY);
            }
            if (videoInput.DeviceType.Equals("1a3c1024") && version == 1)
            { 
                float scale1024X = 1.1464461f;
                float scale1024Y = 1.1462418f;
                videoInput.SetDeviceFormatScale(scale1024X, scale1024Y);
            }
			// 實時預覽優先模式使用 Format Scale 進行微調
			if (videoInput.DeviceType.Equals("1a3c1600"))
            {
                videoInput.SetDeviceFormatScale(1.41f,1.41f);
            }
            #endregion

            string[] resolutions = videoInput.GetDeviceFormatName();

			// For Version 6, only the first "1280 x 1024, YUY2" entry is renamed. ChangeResolution
			// looks for the renamed name in order to set zoom 0.5.
			if (Version == 6)
			{
				string Filter = "1280 x 1024, YUY2";
				for (int i = 0; i < resolutions.Length; i++)
				{
					if (resolutions[i].Equals(Filter))
					{
						resolutions[i] = "1280 x 960, YUY2";
						break;
					}
				}
			}
			// The index is cleared and announced before the list is swapped, and then taken from
			// the device's current resolution.
			selectedResolutionIndex = -1;
			OnPropertyChanged("SelectedResolutionIndex");

			// 更新提供的格式列表
			ResolutionList = resolutions.ToList<string>();
			// The field is written directly, so ChangeResolution does not run here; only the
			// notification that follows is raised.
			selectedResolutionIndex = videoInput.Resolution;

			// 要強制更新一次，因為有可能原先解析度的索引是0，而且型號也一樣，那就無法觸發更新了
			OnPropertyChanged("SelectedResolutionIndex");
		}

		/// <summary>
		/// 解析度變更動作時需要連動的事項
		/// </summary>
		private void ChangeResolution()
		{
			// Zoom is reset to 1 before switching. The Version 6 1280 x 960 case sets it back to
			// 0.5 at the end.
			if (DeviceZoomValue != 1)
				DeviceZoomValue = 1;

			// A negative index skips every device call; only the zoom reset takes effect.
			if (SelectedResolutionIndex >= 0)
			{
				videoInput.Resolution = SelectedResolutionIndex;

				// because set new resolution need to update FOV and read flat field correct ref/sum image, so need to set its FOV
				// and then need to update once that we want
				videoInput.SetDeviceFOV(FovX, FovY);
				DefaultDpi = videoInput.GetDeviceDPI();
				videoInput.SetGrabbedDPI(CurrentDpi);

				#region Preview Size

				// The preview size is read back from the device's active format into
				// ResolutionX/Y. The ExpAutoFlag self-assignment that follows re-runs that setter
				// with its current value.
				Size s = videoInput.GetDeviceFormat();
				ResolutionX = (int)s.Width;
				ResolutionY = (int)s.Height;

				// 更新一次預覽尺寸是為了讓產生出來的預覽數據更新
				ExpAutoFlag = ExpAutoFlag;
				#endregion

				if (Version == 6 && SelectedResolutionName == "1280 x 960, YUY2")
					DeviceZoomValue = 0.5;
			}
		}

		#endregion

		public void FovCorrection()
		{
			// The dialog text is chosen by Lang 0, 1 or 2. The normalized mask set next spans x
			// 0.4375–0.5625 and y 0.3875–0.5375 of the frame.
			if (Lang == 0)
                cDialog = new CustomDialog(msgFov0, false);
			if (Lang == 1)
				cDialog = new CustomDialog(msgFov1, false);
			if (Lang == 2)
				cDialog = new CustomDialog(msgFov2, false);

			// 位置掌握在全影像範圍中間
			videoInput.SetDeviceMaskRect(
				new Rect(0.4375, 0.3875f, 0.125, 0.15f));

			// 開始位置
			cDialog.WindowStartupLocation = WindowStartupLocation.Manual;
			// With manual startup location, the dialog opens at screen position 250,250.
			cDialog.Left = 250;
			cDialog.Top = 250;

			if (cDialog.ShowDialog() == true)
			{
				// FOV is zeroed before measuring. The chess-only grab loop then runs while
				// Thread.Sleep blocks this thread for 500 ms, and only then is the result read.
				FovX = 0;
				FovY = 0;

				// 開啟一反復抓取的迴圈
				videoInput.SetGrabChessOnly(true);
				// 主程式延遲 0.5 秒後才讀取
				Thread.Sleep(500);

				// 抓到的數值需同時更新至 FOV 和 Resolution
				Size realScale = videoInput.GetDeviceFOV();
				// Measured values are rounded to one decimal (312.46 becomes 312.5). Each is
				// stored as the current, default and maximum FOV, so later VisionSize switches use
				// the calibrated values.
				FovX = (float)Math.Round(realScale.Width, 1);
				DefaultFovX = FovX;
				fovMaxX = FovX;
				FovY = (float)Math.Round(realScale.Height, 1);
				DefaultFovY = FovY;
				fovMaxY = FovY;
				DefaultDpi = videoInput.GetDeviceDPI();

				// 當校正完顯示更新後，將 Mask 的設定歸零
				videoInput.SetDeviceMaskRect(new Rect(0, 0, 0, 0));
                // The mask is cleared before chess-only grabbing is turned off. On cancel only the
                // mask is cleared, since the grab loop never started.
                videoInput.SetGrabChessOnly(false);
            }
			else
			{
				videoInput.SetDeviceMaskRect(new Rect(0, 0, 0, 0));
			}
		}

		public bool IsFovMea
		{
			get
			{
				return isFovMea;
			}
			set
			{
				isFovMea = value;

				if (isFovMea == true)
				{
					// Enabling measurement turns scan book off first. Scan book's off path can
					// call SetDeviceRuler(false), so it has to finish before this setter loads its
					// own ruler.
					IsFovMeaOpen = false;
					IsScanBookChecked = false;

					if (Lang == 0)
						winTip.ShowMessage("Please confirm that FOV correction has been performed");
					if (Lang == 1)
						winTip.ShowMessage("請確認已進行過FOV校正");
					if (Lang == 2)
						winTip.ShowMessage("请确认已进行过FOV校正");
					// Uses the same FOV, DPI and grabbed-DPI sequence as a resolution change.
					videoInput.SetDeviceFOV(FovX, FovY);
					DefaultDpi = videoInput.GetDeviceDPI();
					videoInput.SetGrabbedDPI(CurrentDpi);

					// 膠捲尺為格線
					string filename = string.Format("{0}\\{1}", pathMain, dsImage);
					// The ruler image is looked up in pathMain and, if missing, copied there from
					// the working directory. If it is still missing, IsFovMea is set false
					// recursively. That reopens IsFovMeaOpen, turns the ruler off and raises
					// IsFovMea twice.
					if (!System.IO.File.Exists(filename))
					{
						string path = System.Environment.CurrentDirectory;
						string tofile = System.IO.Path.Combine(path, dsImage);
						System.IO.Directory.CreateDirectory(pathMain);
						if (System.IO.File.Exists(tofile))
							System.IO.File.Copy(tofile, filename, true);

						if (System.IO.File.Exists(filename))
						{
							videoInput.LoadDeviceRulerFile(filename);
							videoInput.SetDeviceRuler(isFovMea);
						}
						else
						{
							IsFovMea = false;
						}
					}
					else
					{
						videoInput.LoadDeviceRulerFile(filename);
						videoInput.SetDeviceRuler(isFovMea);
					}
				}
				else
				{
					// Switching off reopens the menu and turns the ruler off, but does not reload
					// or clear the ruler file.
					IsFovMeaOpen = true;
					videoInput.SetDeviceRuler(isFovMea);
				}

				OnPropertyChanged("IsFovMea");

			}
		}

		public bool IsFovMeaOpen
		{
			get
			{
				return isFovMeaOpen;
			}
			set
			{
				isFovMeaOpen = value;
				OnPropertyChanged("IsFovMeaOpen");
			}
		}

		#region Color Filter

		/// <summary>
		/// 彩色濾鏡
		/// 不透明度
		/// </summary>
		public int WRGBFilterOpacity
		{
			get
			{
				return wRGBFilterOpacity;
			}
			set
			{
				// Values outside 0–100 are ignored without notification.
				if (value < 0 || value > 100)
					return;

				wRGBFilterOpacity = value;

				// The filter is resent only while it is switched on, so edits made while it is off
				// are stored and applied when it is turned on.
				if (isRGBFilterChecked)
					SetColorFilter();

				OnPropertyChanged("WRGBFilterOpacity");
			}
		}

		/// <summary>
		/// 濾鏡色彩
		/// </summary>
		public Color WRGBFilterColor
		{
			get
			{
				return wRGBFilterColor;
			}
			set
			{
				wRGBFilterColor = value;

				if (isRGBFilterChecked)
					SetColorFilter();

				OnPropertyChanged("WRGBFilterColor");
			}
		}

		/// <summary>
		/// 彩色濾鏡
		/// </summary>
		public bool IsRGBFilterChecked
		{
			get
			{
				return isRGBFilterChecked;
			}
			set
			{
				isRGBFilterChecked = value;

				// SetColorFilter is called for both on and off; the off case sends alpha 0.
				SetColorFilter();

				OnPropertyChanged("IsRGBFilterChecked");
			}
		}

		/// <summary>
		/// 設定彩色覆蓋濾鏡
		/// </summary>
		public void SetColorFilter()
		{
			// Uses the same packing as the watermark: opacity 40 gives alpha 102, and R=0, G=0,
			// B=255 gives 16711680. When the filter is unchecked the color is still sent, but with
			// alpha 0.
			int alpha = (int)(((double)wRGBFilterOpacity / 100) * 255);

			int col = wRGBFilterColor.R;
			col = col + (wRGBFilterColor.G * 256);
			col = col + (wRGBFilterColor.B * 256 * 256);

			if (isRGBFilterChecked)
				videoInput.SetDeviceColorFilter(col, alpha);
			else
				videoInput.SetDeviceColorFilter(col, 0);
		}
		#endregion

		#region ScanBook

		public bool IsScanBookChecked
		{
			get
			{
				return isScanBookChecked;
			}
			set
			{
				isScanBookChecked = value;

				if (isScanBookChecked == true)
				{
					// Enabling scan book switches off the conflicting features. isOcrChecked and
					// isOcrEnabled are written as fields, so no change is raised for them.
					IsScanBookOpen = false;
					IsHoughOrBookOpen = false;
					IsScanOpen = false;
					IsFillBorder = false;
					IsFillHold = false;
					IsMugshotChecked = false;
					IsCorrectCurve = false;
					IsCleanFinger = false;
					IsCleanShadow = false;
					IsAutoRotate = false;
					IsBarcodeChecked = false;
					isOcrChecked = false;
					isOcrEnabled = false;
					IsMergeEnabled = false;
					IsMergeChecked = false;
					// IsFovMea is cleared before the line ruler is loaded, because its off path
					// calls SetDeviceRuler(false).
					IsFovMea = false;

					videoInput.SetDeviceFOV(FovX, FovY);
					DefaultDpi = videoInput.GetDeviceDPI();
					videoInput.SetGrabbedDPI(CurrentDpi);

					// 膠捲尺為格線
					string filename = string.Format("{0}\\{1}", pathMain, lineImage);
					// Uses the same lookup, copy and fallback as FOV measurement, with lineImage.
					// On failure, the recursive IsScanBookChecked = false re-enables the menus if
					// Hough deskew is off.
					if (!System.IO.File.Exists(filename))
					{
						string path = System.Environment.CurrentDirectory;
						string tofile = System.IO.Path.Combine(path, lineImage);
						System.IO.Directory.CreateDirectory(pathMain);
						if (System.IO.File.Exists(tofile))
							System.IO.File.Copy(tofile, filename, true);

						if (System.IO.File.Exists(filename))
						{
							videoInput.LoadDeviceRulerFile(filename);
							videoInput.SetDeviceRuler(isScanBookChecked);
						}
						else
						{
							IsScanBookChecked = false;
						}
					}
					else
					{
						videoInput.LoadDeviceRulerFile(filename);
						videoInput.SetDeviceRuler(isScanBookChecked);
					}
				}
				else if (!isScanBookChecked && !isHoughDeskewChecked)
				{
					// The menus come back only when both scan book and Hough deskew are off, so
					// the shared menus stay closed while either one is active.
					IsScanBookOpen = true;
					IsHoughOrBookOpen = true;
					IsScanOpen = true;
					isOcrEnabled = true;
					IsMergeEnabled = true;

					videoInput.LoadDeviceRulerFile("");
					videoInput.SetDeviceRuler(isScanBookChecked);
				}

				// These notifications are raised even when neither branch ran, which happens when
				// scan book is turned off while Hough deskew is on.
				OnPropertyChanged("IsScanBookOpen");
				OnPropertyChanged("IsHoughOrBookOpen");
				OnPropertyChanged("IsScanOpen");
				OnPropertyChanged("IsScanBookChecked");
			}
		}

		public bool IsScanBookOpen
		{
			get
			{
				return isScanBookOpen;
			}
			set
			{
				isScanBookOpen = value;
				OnPropertyChanged("IsScanBookOpen");
			}
		}

		public int ScanBookMethod
		{
			get
			{
				return scanBookMethod;
			}
			set
			{
				scanBookMethod = value;
				OnPropertyChanged("ScanBookMethod");
				OnPropertyChanged("ScanBookMethodLR");
				OnPropertyChanged("ScanBookMethodRL");
			}
		}

		/// <summary>
		/// 書本攤平左開右開
		/// 左開
		/// </summary>
		public bool ScanBookMethodLR
		{
			get
			{
				return scanBookMethod == 0;
			}
			set
			{
				if (value)
					ScanBookMethod = 0;
			}
		}

		/// <summary>
		/// 書本攤平左開右開
		/// 右開
		/// </summary>
		public bool ScanBookMethodRL
		{
			get
			{
				return scanBookMethod == 1;
			}
			set
			{
				if (value)
					ScanBookMethod = 1;
			}
		}
		#endregion

		#region Hough

		/// <summary>
		/// 最外在選單第一列
		/// </summary>
		public bool IsHoughOrBookOpen
		{
			get
			{
				return isHoughOrBookOpen;
			}
			set
			{
				isHoughOrBookOpen = value;
				OnPropertyChanged("IsHoughOrBookOpen");
			}
		}

		/// <summary>
		/// 一般攤平
		/// </summary>
		public bool IsHoughDeskewChecked
		{
			get
			{
				return isHoughDeskewChecked;
			}
			set
			{
				isHoughDeskewChecked = value;

				if (isHoughDeskewChecked == true)
				{
					// Enabling deskew switches off the same features as scan book, but leaves
					// IsScanOpen and the ruler untouched and resets SelectedFormatIndex to 0. It
					// does not clear IsScanBookChecked.
					IsHoughOrBookOpen = false;
					IsHoughOpen = false;
					IsFillBorder = false;
					IsFillHold = false;
					IsMugshotChecked = false;
					IsCorrectCurve = false;
					IsCleanFinger = false;
					IsCleanShadow = false;
					IsAutoRotate = false;
					IsBarcodeChecked = false;
					isOcrChecked = false;
					isOcrEnabled = false;
					IsMergeEnabled = false;
					IsMergeChecked = false;
					IsFovMea = false;
					SelectedFormatIndex = 0;    // jpg
				}
				else if (!isHoughDeskewChecked && !isScanBookChecked)
				{
					// This mirrors scan book's off branch: menus reopen only when both flattening
					// modes are off.
					IsHoughOrBookOpen = true;
					IsHoughOpen = true;
					isOcrEnabled = true;
					IsMergeEnabled = true;
				}

				OnPropertyChanged("IsHoughOrBookOpen");
				OnPropertyChanged("IsHoughOpen");
				OnPropertyChanged("IsHoughDeskewChecked");
			}
		}

		/// <summary>
		/// 最外在選單第二列而且第一項
		/// </summary>
		public bool IsHoughOpen
		{
			get
			{
				return isHoughOpen;
			}
			set
			{
				isHoughOpen = value;
				OnPropertyChanged("IsHoughOpen");
			}
		}

		/// <summary>
		/// 文件攤平
		/// </summary>
		public bool IsScanOpen
		{
			get
			{
				return isScanOpen;
			}
			set
			{
				isScanOpen = value;
				OnPropertyChanged("IsScanOpen");
			}
		}

		/// <summary>
		/// 攤平模式
		/// 0 黑色比重 | 1 白色比重
		/// </summary>
		public int HoughDeskewMethod
		{
			get
			{
				return houghDeskewMethod;
			}
			set
			{
				houghDeskewMethod = value;
				OnPropertyChanged("HoughDeskewMethod");
				OnPropertyChanged("HoughDeskewMethodBK");
				OnPropertyChanged("HoughDeskewMethodWh");
			}
		}

		/// <summary>
		/// 攤平模式
		///	0 黑色比重
		/// </summary>
		public bool HoughDeskewMethodBK
		{
			get
			{
				return houghDeskewMethod == 0;
			}
			set
			{
				if (value)
					HoughDeskewMethod = 0;
			}
		}

		/// <summary>
		/// 攤平模式
		/// 1 白色比重
		/// </summary>
		public bool HoughDeskewMethodWh
		{
			get
			{
				return houghDeskewMethod == 1;
			}
			set
			{
				if (value)
					HoughDeskewMethod = 1;
			}
		}

		#endregion

		#region Color Effect

		/// <summary>
		/// 色彩模式
		/// </summary>
		public int ColorMode
		{
			get
			{
				return colorMode;
			}
			set
			{
				colorMode = value;
				// The device mode is set before the notifications, and the merge rule below is
				// applied afterwards.
				videoInput.ColorMode = colorMode;
				OnPropertyChanged("ColorMode");
				OnPropertyChanged("IsColorMode0");
				OnPropertyChanged("IsColorMode1");
				OnPropertyChanged("IsColorMode2");
				OnPropertyChanged("IsColorMode3");

                //第二台相機在彩色黑白模式下無法使用合併檔
                if (IsFun2ndDevice && Is2ndDeviceOpened)
                {
                    // With the second-device feature on and that device open, any mode other than
                    // 0 disables and unchecks merge. Mode 0 re-enables merge but does not re-check
                    // it.
                    if (colorMode != 0)
                    {
                        IsMergeEnabled = false;
                        IsMergeChecked = false;
                    }
                    else
                    {
                        IsMergeEnabled = true;
                    }
                }
			}
		}

		public bool IsColorMode0
		{
			get
			{
				return colorMode == 0;
			}
			set
			{
				if (value)
				{
					ColorMode = 0;
				}

			}
		}

		public bool IsColorMode1
		{
			get
			{
				return colorMode == 1;
			}
			set
			{
				if (value)
				{
					ColorMode = 1;
				}
			}
		}

		public bool IsColorMode2
		{
			get
			{
				return colorMode == 2;
			}
			set
			{
				if (value)
				{
					ColorMode = 2;
				}
			}
		}

		public bool IsColorMode3
		{
			get
			{
				return colorMode == 3;
			}
			set
			{
				if (value)
				{
					ColorMode = 3;
				}
			}
		}

		/// <summary>
		/// 實時偵過抓色機制開啟
		/// </summary>
		public bool IsColorPreview
		{
			get
			{
				return isColorPreview;
			}
			set
			{
				isColorPreview = value;
				videoInput.SetColorPreview(isColorPreview);
				OnPropertyChanged("IsColorPreview");
			}
		}
		#endregion

		#region Rotation

		/// <summary>
		/// 0 | 90 | 180 | 270
		/// </summary>
		public int Rotate
		{
			get
			{
				return rotate;
			}
			set
			{
				rotate = value;
				// This rotates the live device image; ImageRotate below rotates files that are
				// already saved.
				videoInput.Rotate = rotate;
				OnPropertyChanged("Rotate");
				OnPropertyChanged("IsRotate0");
				OnPropertyChanged("IsRotate90");
				OnPropertyChanged("IsRotate180");
				OnPropertyChanged("IsRotate270");
			}
		}

		public bool IsRotate0
		{
			get
			{
				return rotate == 0;
			}
			set
			{
				if (value)
					Rotate = 0;
			}
		}

		public bool IsRotate90
		{
			get
			{
				return rotate == 90;
			}
			set
			{
				if (value)
					Rotate = 90;
			}
		}

		public bool IsRotate180
		{
			get
			{
				return rotate == 180;
			}
			set
			{
				if (value)
					Rotate = 180;
			}
		}

		public bool IsRotate270
		{
			get
			{
				return rotate == 270;
			}
			set
			{
				if (value)
					Rotate = 270;
			}
		}

		/// <summary>
		/// 圖片旋轉
		/// </summary>
		/// <param name="angle"></param>
		public void ImageRotate(int angle)
		{
			string[] list = SelectedPhotoFiles;

			// A null or empty selection shows the error tip in the current language and returns
			// without rotating anything.
			if (list == null || list.Length <= 0)
			{
				if (Lang == 0)
					winTip.ShowMessage(msgError0);
				if (Lang == 1)
					winTip.ShowMessage(msgError1);
				if (Lang == 2)
					winTip.ShowMessage(msgError2);
				return;
			}
			try
			{
				for (int i = 0; i < list.Length; i++)
				{
					// Each file is rotated on disk, and every PhotoList entry with an exactly
					// equal filename is reloaded. An exception stops the loop, and files already
					// rotated stay rotated.
					videoInput.FileRotate(list[i], angle);

					// update for view
					foreach (PhotoData data in PhotoList)
					{
						if (data.Filename.Equals(list[i]))
						{
							// 讀取新影像
							data.CreateImage(list[i]);
						}
					}
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
		}
		#endregion

		#region Merge

		/// <summary>
		/// 圖片合併
		/// </summary>
		/// <param name="method"></param>
		public void ImageMerge(int method)
		{
			string[] list = SelectedPhotoFiles;
			if (list == null || list.Length <= 0)
			{
				if (Lang == 0)
					winTip.ShowMessage(msgError0);
				if (Lang == 1)
					winTip.ShowMessage(msgError1);
				if (Lang == 2)
					winTip.ShowMessage(msgError2);
				return;
			}

			// 數量判斷
			if (method == 0 || method == 1)
			{
				if (list.Length < 2)
				{
					if (Lang == 0)    
						winTip.ShowMessage(msgLess0);
					if (Lang == 1)
						winTip.ShowMessage(msgLess1);
					if (Lang == 2)
						winTip.ShowMessage(msgLess2);
					return;
				}
				
				if (list.Length > 2)
				{
					if (Lang == 0)
						winTip.ShowMessage(msgOver0);
					if (Lang == 1)
						winTip.ShowMessage(msgOver1);
					if (Lang == 2)
						winTip.ShowMessage(msgOver2);
					return;
				}
			}

			if (method == 2)
			{
				if (list.Length < 4)
				{
					if (Lang == 0)
						winTip.ShowMessage(msgLess0);
					if (Lang == 1)
						winTip.ShowMessage(msgLess1);
					if (Lang == 2)
						winTip.ShowMessage(msgLess2);
					return;
				}
				
				if (list.Length > 4)
				{
					if (Lang == 0)
						winTip.ShowMessage(msgOver0);
					if (Lang == 1)
						winTip.ShowMessage(msgOver1);
					if (Lang == 2)
						winTip.ShowMessage(msgOver2);
					return;
				}
			}

			// The output name comes from GetNextFilename for the current save format. The ticket
			// supplies both the filename and the thumbnail used below.
			TakePictureTicket t = new TakePictureTicket(GetNextFilename(SelectedFormat), SelectedFormat, string.Empty, false);
			string filename = t.filename;
			if (videoInput.CombineImages(list.ToArray(), filename, method, 0))
			{
				// The result joins the photo list only when the format index is below 5 or its
				// extension is supported. Otherwise a save tip with the path is shown.
				if (SelectedFormatIndex < 5 || GetExtendExtSupport(SelectedFormatExt))
				{
					PhotoData pData = new PhotoData(t.filename, t.thumbnail, new PhotoData.SELECT_PHOTO_DATA(SelectPhotoData));
					AddPhotoData(pData);

					if (SelectedTab == 1)
					{
						SelectedPhotoItem = pData;
						ViewPhotoData();

						// The flags are set in the order barcode, OCR, MICR, and each overwrites
						// RecogPageIndex, so the last enabled one wins. For example, barcode plus
						// OCR leaves the index at 1.
						if (BarcodeScanMethod != 0)
						{
							MViewer.HasBarcode = true;
							MViewer.HasResult = true;
							MViewer.RecogPageIndex = 0;
						}

						if (isOcrChecked)
						{
							MViewer.HasOcr = true;
							MViewer.HasResult = true;
							MViewer.RecogPageIndex = 1;
						}

						if (IsMicrChecked)
						{
							MViewer.HasMicr = true;
							MViewer.HasResult = true;
							MViewer.RecogPageIndex = 2;
						}
					}
				}
				else
				{
					winTip.ShowMessage(string.Format("{0}\n{1}", STRING_SaveComplete, t.filename));
				}
			}


		}
		#endregion

		#region BarCode

		/// <summary>
		/// Nothing happens during auto grab or recording. Merge is switched off, and is not
		/// restored afterwards.
		/// </summary>
		public void BarCodeImage()
		{
			// 自動連拍
			if (IsAutoGrabChecked)
				return;
			// 錄影
			if (IsRecorded)
				return;

			// 關閉拼接，目的是為使一次只搜尋 1 張影像，而不是 2 張影像
			if (IsMergeChecked)
				IsMergeChecked = false;

			// 條碼
			bool barcode = IsBarcodeChecked;
			// 使用條碼
			IsBarcodeChecked = true;
			// The barcode flag is forced on only for this call and restored to its earlier value
			// right after TakeNextPicture returns.
			TakeNextPicture();
			// 還原狀態
			IsBarcodeChecked = barcode;
		}
		#endregion
	}
}
