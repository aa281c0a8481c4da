/*
 * Holds the bindable state of this ViewModel part: language, save format, file naming, panel
 * expansion and the photo history list. Most setters raise property-changed notices, and some also
 * raise them for values computed from the same field (Lang for the language flags, UiExpandedFlag
 * for every panel flag). Saving works in a fixed order: SelectPhotoData numbers the picked items,
 * SelectedPhotoFiles returns their paths in that order, and SavePhotoDataWithBarcode names the
 * output from a barcode or from GetNextFilename, writes one TIFF or PDF and then deletes the
 * sources. SaveFolder must be assigned before GetNextFilename runs, because that setter builds
 * dirFolder.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using DaltaTix.VideoControl;
using System.Collections.ObjectModel;
namespace DaltaTix {
	public partial class ViewModel : ViewModelBase {

		// 語系 (0:英文, 1:繁體中文, 2:簡體中文)
		public int Lang { 
			get { 
				return lang; 
			} 
			// Private, so the language changes only through SetLanguage; IsChinese, IsOtherLang
			// and IsSupportModiOcr are computed from lang, so each is re-announced here for
			// bindings to re-read it.
			private set { 
				lang = value; 
				OnPropertyChanged("Lang");
				OnPropertyChanged("IsChinese");
				OnPropertyChanged("IsOtherLang");
				OnPropertyChanged("IsSupportModiOcr");
			} 
		}
		
		// 是否為中文模式
		public bool IsChinese { get { return (lang == 1 || lang == 2); } }
		// 是否為其他模式
		public bool IsOtherLang { get { return (lang == 0); } }
		// 是否是支援 OCR 的中文版本
		public bool IsSupportModiOcr { get { return (lang == 2 && funEnable[5]); } }
		// 是否支援影像處理相關功能
		public bool IsVisionEanbled { get { return isVisionEanbled; } set { isVisionEanbled = value; OnPropertyChanged("IsVisionEanbled"); } }
		// 是否支援旋轉角度
		public bool IsRotateEnabled { get { return isRotateEnabled; } set { isRotateEnabled = value; OnPropertyChanged("IsRotateEnabled"); } }
		// 是否支援解析度調整
		public bool IsResolutionEnabled { get { return isResolutionEnabled; } set { isResolutionEnabled = value; OnPropertyChanged("IsResolutionEnabled"); } }

		// 目前主畫面分頁
		public int SelectedTab { get { return selectedTab; } set { selectedTab = value; OnPropertyChanged("SelectedTab"); } }
		// 其他模式的切換分頁
		public int SelectedAdvancedPage { get { return selectedAdvancedPage; } set { selectedAdvancedPage = value; OnPropertyChanged("SelectedAdvancedPage"); } }
		// 是否啟用歷史攝影畫面 (旨在 出發新影像共用時，讓歷史攝影畫面收合)
		public bool IsOpening { get { return isOpening; } set { isOpening = value; OnPropertyChanged("IsOpening"); } }

		// 歷史攝影畫面是否為展開
		public bool IsHistoryExpended { get { return isHistoryExpended; } set { isHistoryExpended = value; OnPropertyChanged("IsHistoryExpended"); } }

		// 目前設定的儲存格式 ( 0:JPEG, 1:BMP, 2:PNG, 3:TIF, 4:GIF, 5:PDF, 6:SpecialExt )
		public int SelectedFormatIndex { get { return selectedFormatIndex; } set { selectedFormatIndex = value; OnPropertyChanged("SelectedFormatIndex"); } }
		// 目前設定的語系 ( 0:英文, 1:繁體中文, 2:簡體中文 )
		public int SelectedLangIndex { get { return selectedLangIndex; } set { selectedLangIndex = value; OnPropertyChanged("SelectedLangIndex"); } }
		// 目前設定的儲存格式 (副檔名)
		public string SelectedFormatExt { 
			get { 
				// Index 6 or higher takes the custom extension in subFormat; lower indices go
				// through GetExtByIndex, e.g. 5 gives ".pdf".
				return (selectedFormatIndex >= 6) ? subFormat : GetExtByIndex(selectedFormatIndex); 
			} 
		}
		// 目前設定的儲存格式 ( 0:JPEG, 1:BMP, 2:PNG, 3:TIF, 4:GIF, 5:PDF, 6:SpecialExt )
		public string SelectedFormat { 
			get { 
				// Unlike SelectedFormatExt, index 6 or higher falls to the default branch of
				// GetExtByIndex and reads back as ".jpg".
				return GetExtByIndex(selectedFormatIndex); 
			} 
			set { 
				// Goes through SelectedFormatIndex so that its notice is raised; an extension
				// GetIndexByExt does not list maps to 0 (JPEG).
				SelectedFormatIndex = GetIndexByExt(value); 
			} 
		}

		// 是否自動歪斜校正
		public bool IsAutoRotate { get { return isAutoRotate; } set { isAutoRotate = value; OnPropertyChanged("IsAutoRotate"); } }

		// 檔案代碼模式
		public string strCode32 { get { return _strCode32; } set { _strCode32 = value; OnPropertyChanged("strCode32"); } }
		// 檔案代碼模式，解碼成整數的結果
		public int int32 { get { return _int32; } set { _int32 = value; OnPropertyChanged("int32"); } }

		public void RunProcess(string filename, string arg) {
			// Dispose at the end of the using block releases only this Process object; the started
			// program keeps running after the method returns.
			using (Process newProcess = new Process()) {
				newProcess.StartInfo.FileName = filename;
				newProcess.StartInfo.Arguments = arg;
				newProcess.Start();
			}
		}
		/// <summary>
		/// 根據系統語系，設定 Lang 數值
		/// </summary>
		/// <param name="langId">謂詞系統語系的字串</param>
		public void SetLanguage(string langId) {
			// Lower-casing lets "zh-TW" and "zh-tw" match alike; every other tag, including other
			// Chinese regions, gives 0, and a null langId throws.
			switch (langId.ToLowerInvariant()) {
				case "zh-tw":
					Lang = 1;
					break;
				case "zh-cn":
					Lang = 2;
					break;
				default:
					Lang = 0;
					break;
			}
		}

		#region 證書模式
		
		/// <summary>
		/// 整數轉換為 32進位的證書字串
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns>
		#region 編解碼

		public string ConvertToCode32(int value) {
			// Base-32 conversion over this 32-character table. The do-while emits one digit even
			// for 0, so 0 gives "0". Digits are pushed least significant first and the stack array
			// comes out in pop order, most significant first: 100 = 3*32 + 4 gives "34". Expects
			// value to be non-negative, since a negative remainder would index outside the table.
			string CHAR_CODE32 = "0123456789BCDFGHJKLMNPQRSTUVWXYZ";
			Stack<char> stack = new Stack<char>();
			do {
				stack.Push(CHAR_CODE32[value % CHAR_CODE32.Length]);
				value /= CHAR_CODE32.Length;
			} while (value > 0);
			return new string(stack.ToArray());
		}
		/// <summary>
		/// 證書字串解碼換算為十進位數值
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns>
		public int Code32ToInt32(string value) {
			// Inverse of ConvertToCode32: each character multiplies the running total by 32 and
			// adds its table position, so "34" gives 3*32 + 4 = 100. Null or empty gives 0, and a
			// character missing from the table adds -1.
			string CHAR_CODE32 = "0123456789BCDFGHJKLMNPQRSTUVWXYZ";
			if (string.IsNullOrEmpty(value))
				return 0;
			int result = 0;
			for (var i = 0; i < value.Length; i++) {
				result *= CHAR_CODE32.Length;
				result += CHAR_CODE32.IndexOf(value[i]);
			}
			return result;
		}
		#endregion 編解碼

		/// <summary>
		/// 影像要另存新檔時，要使用的資料夾路徑
		/// </summary>
		public string SaveFolder {
			get { return saveFolder; }
			set {
				saveFolder = value;
				// GetNextFilename lists and creates folders through this DirectoryInfo, so it
				// stays in step with saveFolder only when the path is set through this property; a
				// null value throws here.
				dirFolder = new DirectoryInfo(value);
				OnPropertyChanged("SaveFolder");
			}
		}
		/// <summary>
		/// 影像另存的檔名，所使用的字首
		/// </summary>
		public string FileHeader { get { return fileHeader; } set { fileHeader = value; OnPropertyChanged("FileHeader"); } }
		/// <summary>
		/// 影像檔名中，搭配檔名字首的編號數字
		/// </summary>
		public int FileIndex { get { return fileIndex; } set { fileIndex = value; OnPropertyChanged("FileIndex"); } }
        /// <summary>
        /// 檔名字首所使用的條件資訊
        /// </summary>
        public List<FilePrefixInfo> FilePrefixList { get { return filePrefixList; } set { filePrefixList = value; OnPropertyChanged("FilePrefixList"); } }
		// 目前設定的檔名字首所搭配的條件編號
		public int SelectedFilePrefixIndex { get { return selectedFilePrefixIndex; } set { selectedFilePrefixIndex = value; OnPropertyChanged("SelectedFilePrefixIndex"); } }
		// 目前設定的檔名字首所搭配的條件內容
		public string SelectedFilePrefix { get { return (selectedFilePrefixIndex >= 0) ? filePrefixList[selectedFilePrefixIndex].Name : string.Empty ; } }

		// 是否有讀取檔名字首的資料夾
		public bool IsPrefixDocOpended { get { return isPrefixDocOpended; } private set { isPrefixDocOpended = value; OnPropertyChanged("IsPrefixDocOpended"); } }
		/// <summary>
		/// 由副檔名字串轉換為 ComboBox 內 Item 的編號
		/// </summary>
		/// <param name="ext">副檔名字串, e.g. ".jpg"</param>
		/// <returns></returns>
		public int GetIndexByExt(string ext) {
			// Matching is exact and case-sensitive, so ".JPG", ".jpeg" or any unlisted extension
			// returns 0.
			switch (ext) {
				case ".bmp":
					return 1;
				case ".png":
					return 2;
				case ".tif":
					return 3;
				case ".gif":
					return 4;
				case ".pdf":
					return 5;
				default: //jpg
					return 0;
			}
		}
		/// <summary>
		/// 由 ComboBox 內 Item 的編號轉換為副檔名字串
		/// </summary>
		/// <param name="index">Item 的編號</param>
		/// <returns></returns>
		public string GetExtByIndex(int index) {
			// Any index outside 1 to 5, including 6 and negatives, gives ".jpg".
			switch (index) {
				case 1:
					return ".bmp";
				case 2:
					return ".png";
				case 3:
					return ".tif";
				case 4:
					return ".gif";
				case 5:
					return ".pdf";
			}
			return ".jpg"; //default
		}

		// 是否支援其他副檔名
		public bool GetExtendExtSupport(string ext) { return (IsFunExtendExt && supportExt.Contains(ext)); }

		/// <summary>
		/// 儲存影像 (含掃描條碼)
		/// </summary>
		/// <param name="ext"></param>
		private void SavePhotoDataWithBarcode(string ext) {
			// Paths come back already sorted by each photo's SelectedIndex, which sets the page
			// order of the output file.
			string[] files = this.SelectedPhotoFiles;
			if (files == null || files.Length <= 0) { return; }
			#region 檢查儲存資料夾是否存在
			// The save is abandoned, with the error shown, if the folder can't be created; nothing
			// is scanned or written in that case.
			if (!Directory.Exists(SaveFolder)) {
				try {
					Directory.CreateDirectory(SaveFolder);
				} catch (Exception ex) {
					CustomDialog.ShowMessage(ex.Message, false);
					return;
				}
			}
			#endregion 檢查儲存資料夾是否存在
			#region 掃描瀏覽第一張影像上是否有條碼
			// Only the first file in save order is scanned; its barcode text names the whole
			// multi-page output.
			string barcode = BarcodeR.ScanBarcode(files.First<string>());
			string filename;
			//檔名字首是否需要使用條碼的內容
			if (string.IsNullOrEmpty(barcode) || !VerifyFilename(barcode)) {
				// An empty barcode, or one holding a character not allowed in file names, falls
				// back to the normal naming rule.
				filename = GetNextFilename(ext);
			} else {
				// The barcode name is used as is, so a file of the same name already in the folder
				// is not looked for here.
				filename = Path.Combine(SaveFolder, string.Format("{0}{1}", barcode, ext));
			}
			#endregion 掃描瀏覽第一張影像上是否有條碼
			#region 存檔
			bool result = false;
			string promptMsg;
			// ".tif" builds a multi-page TIFF; every other extension, not only ".pdf", goes to the
			// PDF writer.
			switch (ext) {
				case ".tif":
					result = videoInput.JpegToTiff(files, filename);
					promptMsg = STRING_TiffSuccess;
					break;
				case ".pdf":
				default:
					result = videoInput.JpegToPdf(files, filename);
					promptMsg = STRING_PdfSuccess;
					#endregion 存檔
					break;
			}
			#region 清理暫存影像記錄
			// Source photos are removed from the list and deleted from disk only after the writer
			// reports success, so a failed save keeps them.
			if (result)
				RemovePhotoDatas();
			#endregion 清理暫存影像記錄
			#region 提示檔名
			if (result)
				CustomDialog.ShowMessage(string.Format("{0}\n{1}", promptMsg, filename), false);
			#endregion 提示檔名
		}
		/// <summary>
		/// 取得下一張要儲存影像的檔名
		/// </summary>
		/// <param name="ext"></param>
		/// <returns></returns>
		public string GetNextFilename(string ext) {
			// Create does nothing when the folder already exists; Refresh reloads the cached
			// folder information before it is searched.
			dirFolder.Create();
			dirFolder.Refresh();
			string dateText = string.Format("{0:yyyyMMddHHmmss}", DateTime.Now);
			// "{Date}" in the header becomes a 14-digit local timestamp; a null FileHeader throws
			// here.
			string rootname = FileHeader.Replace("{Date}", dateText);
            string rootname2;
            // Rule 0 numbers files in order. FileIndex is raised before each try, and the loop
            // goes on while any file with that stem exists, whatever its extension. With header
            // "IMG", FileIndex 6 and IMG0007.png present, it tries IMG0007, finds a match, then
            // takes IMG0008 and leaves FileIndex at 8. The number pads to at least four digits and
            // grows past 9999.
            if (IsSaveFileRule == 0)
            {
                string rootname1;
                FileInfo[] matchedFiles;
                do
                {
                    rootname2 = string.Format("{0}{1:0000}", rootname, ++FileIndex);
                    rootname1 = rootname2 + ".*";
                    matchedFiles = dirFolder.GetFiles(rootname1);
                    if (matchedFiles == null) { break; }
                } while (matchedFiles.Length > 0);
            }
            else if (IsSaveFileRule == 1) {
                // Rule 1 uses the header text alone, without a uniqueness check, so calls made
                // with the same header give the same name.
                rootname2 = rootname;
            } else
            {
                // Any other rule uses only the timestamp, so two saves within the same second
                // share a name.
                rootname2 = dateText;
            }
			string filename = Path.Combine(saveFolder, rootname2 + ext);
			return filename;
		}

		/// <summary>
		/// 取得準備暫存影像的檔名
		/// </summary>
		/// <param name="ext">副檔名字串, e.g. ".jpg"</param>
		/// <returns></returns>
		public string GetTempFilename(string ext) {
			// Builds a name in the system temp folder from the seconds-resolution time and a
			// two-digit counter, starting at "00" and raising the counter while a file of that
			// name exists. Nothing is created here, so two calls before either file is written
			// return the same path.
			DateTime now = DateTime.Now;
			int index = 0;
			string tempFolder = Path.GetTempPath();
			string dateText = string.Format("{0}{1:00}{2:00}{3:00}{4:00}{5:00}", now.Year, now.Month, now.Day, now.Hour, now.Minute, now.Second);
			string filename = string.Format("{0}{1:00}{2}", dateText, index, ext);
			filename = Path.Combine(tempFolder, filename);
			while (File.Exists(filename)) {
				index++;
				filename = string.Format("{0}{1:00}{2}", dateText, index, ext);
				filename = Path.Combine(tempFolder, filename);
			}
			return filename;
		}
		/// <summary>
		/// 檢查檔名關鍵字是否有影響作業系統識別的特殊字元
		/// </summary>
		/// <param name="filename"></param>
		public bool VerifyFilename(string filename) {
			// Returns false if any character is on the platform's invalid file-name list; an empty
			// string passes, and a null one throws.
			char[] invalids = Path.GetInvalidFileNameChars();
			var searchResult = from c in filename where invalids.Contains(c) select c;
			return (searchResult.Count() <= 0);
		}
		/// <summary>
		/// 產生唯一辨識碼，用來調整軟體的試用日期的
		/// </summary>
		/// <returns></returns>
		public string GetUniKey() {
			StringBuilder sb = new StringBuilder(128);//預計長度
			// Takes the first adapter of Ethernet, Wi-Fi or ADSL type in the order the system
			// lists them; with none, a twelve-zero address is used.
			NetworkInterface netCard = NetworkInterface.GetAllNetworkInterfaces().FirstOrDefault<NetworkInterface>(n => (n.NetworkInterfaceType == NetworkInterfaceType.Ethernet || n.NetworkInterfaceType == NetworkInterfaceType.Wireless80211 || n.NetworkInterfaceType == NetworkInterfaceType.AsymmetricDsl));
			string mac = (netCard != null) ? netCard.GetPhysicalAddress().ToString() : "000000000000";
			if (mac.Length > 12)
				mac = mac.Substring(0, 12);
			// The address is read as hex in six-digit halves. Each half is at most 0xFFFFFF =
			// 16777215, which is below 32^5, so it fits in five base-32 digits padded with zeros:
			// 0x000400 = 1024 gives "00100".
			for (int k = 0; k < mac.Length; k += 6) {
				string macnum = mac.Substring(k, 6);
				int num = Convert.ToInt32(macnum, 16);
				sb.Append(ConvertToCode32(num).PadLeft(5, '0'));
			}
			//唯一亂數!
			DateTime now = DateTime.Now;
			// Seconds since midnight are at most 86399, which is below 32^4, so four padded digits
			// always hold them. Year takes three digits, month and day one each (both below 32),
			// the millisecond remainder one, and Next(31) gives 0 to 30 in one digit. With a
			// twelve-digit address the key is 10+3+1+1+4+1+1 = 21 characters.
			int totalSec = 3600 * now.Hour + 60 * now.Minute + now.Second;
			int year = now.Year;
			sb.Append(ConvertToCode32(year).PadLeft(3, '0'));
			sb.Append(ConvertToCode32(now.Month));
			sb.Append(ConvertToCode32(now.Day));
			sb.Append(ConvertToCode32(totalSec).PadLeft(4, '0'));
			sb.Append(ConvertToCode32(now.Millisecond % 32));
			sb.Append(ConvertToCode32(random.Next(31)));
			return sb.ToString();
		}

		/// <summary>
		/// Loads one CSV column as the list of file-name prefixes. Lines are split on plain commas
		/// with no quote handling, rows before startRow are skipped, and rows with too few fields
		/// are dropped. Index counts from 1 over the kept rows only. An empty result still replaces
		/// the list, but the selection and the opened flag are set only when at least one row was
		/// kept. On any read error the message is shown and the old list stays.
		/// </summary>
		private void OpenFilePrefixDocCsv(string filename, int column = 0, int startRow = 0) {
			try {
				var lines = File.ReadAllLines(filename);
				List<FilePrefixInfo> list = new List<FilePrefixInfo>();
				int index = 1;
				for (int i = startRow; i < lines.Length; i++) {
					var words = lines[i].Split(',');
					if (words.Length > column) {
						list.Add(new FilePrefixInfo { Index = index, Name = words[column] });
                        index++;
					}
				}
				this.FilePrefixList = list;
				if (FilePrefixList.Count > 0) {
					SelectedFilePrefixIndex = 0;
					IsPrefixDocOpended = true;
				}
			} catch (Exception ex) {
				CustomDialog.ShowMessage(ex.Message, false);
			}
		}
		#endregion 證書模式
		#region UI 相關
		/// <summary>
		/// UI 可以被拉長的地方
		/// </summary>
		public int UiExpandedFlag {
			get {
				return (int)uiExpandedFlag;
			}
			set {
				// The int is cast straight to the flag set, then every panel property is announced
				// so each bound panel re-reads its own bit.
				uiExpandedFlag = (UiExpand)value;
				OnPropertyChanged("UiExpandedFlag");
				OnPropertyChanged("IsAutoGrabExpanded");
				OnPropertyChanged("IsColorExpanded");
				OnPropertyChanged("IsEnhanceExpanded");
				OnPropertyChanged("IsIDExpanded");
				OnPropertyChanged("IsImgProcessExpanded");
				OnPropertyChanged("IsMaskExpanded");
				OnPropertyChanged("IsMergeExpanded");
				OnPropertyChanged("IsRotateExpanded");
				OnPropertyChanged("IsRecordExpanded");
				OnPropertyChanged("IsWsExpanded");
				OnPropertyChanged("IsFormSpExpanded");
				OnPropertyChanged("IsFlipExpanded");
			}
		}

		// 影像操作 UI 的相關區域，是否為 Visibilty.Visible 模式
		public bool IsRotateExpanded { 
			get { return IsExpandEnabled(uiExpandedFlag, UiExpand.Rotate); } 
			// Setting one panel changes only its bit and announces only that property, not
			// UiExpandedFlag.
			set { uiExpandedFlag = EnableExpand(uiExpandedFlag, UiExpand.Rotate, value); OnPropertyChanged("IsRotateExpanded"); }
		}
		// 自動截取的功能選項
		public bool IsAutoGrabExpanded {
			get { return IsExpandEnabled(uiExpandedFlag, UiExpand.AutoGrab); }
			set { uiExpandedFlag = EnableExpand(uiExpandedFlag, UiExpand.AutoGrab, value); OnPropertyChanged("IsAutoGrabExpanded"); }
		}
		// 影音調整的功能選項
		public bool IsColorExpanded {
			get { return IsExpandEnabled(uiExpandedFlag, UiExpand.Color); }
			set { uiExpandedFlag = EnableExpand(uiExpandedFlag, UiExpand.Color, value); OnPropertyChanged("IsColorExpanded"); }
		}
		// 強化模式的功能選項
		public bool IsEnhanceExpanded {
			get { return IsExpandEnabled(uiExpandedFlag, UiExpand.Enhance); } 
			set { uiExpandedFlag = EnableExpand(uiExpandedFlag, UiExpand.Enhance, value); OnPropertyChanged("IsEnhanceExpanded"); }
		}
		// 證書模式的功能選項
		public bool IsIDExpanded {
			get { return IsExpandEnabled(uiExpandedFlag, UiExpand.ID); }
			set { uiExpandedFlag = EnableExpand(uiExpandedFlag, UiExpand.ID, value); OnPropertyChanged("IsIDExpanded"); }
		}
		// 影像處理工具的功能選項
		public bool IsImgProcessExpanded {
			get { return IsExpandEnabled(uiExpandedFlag, UiExpand.ImgProcess); }
			set { uiExpandedFlag = EnableExpand(uiExpandedFlag, UiExpand.ImgProcess, value); OnPropertyChanged("IsImgProcessExpanded"); }
		}
		// 個資遮罩的監控名單
		public bool IsMaskExpanded {
			get { return IsExpandEnabled(uiExpandedFlag, UiExpand.Mask); }
			set { uiExpandedFlag = EnableExpand(uiExpandedFlag, UiExpand.Mask, value); OnPropertyChanged("IsMaskExpanded"); }
		}
		// 影像黏貼工具的功能選項
		public bool IsMergeExpanded  {
			get { return IsExpandEnabled(uiExpandedFlag, UiExpand.Merge); }
			set { uiExpandedFlag = EnableExpand(uiExpandedFlag, UiExpand.Merge, value); OnPropertyChanged("IsMergeExpanded"); }
		}
		// 自動錄影的功能選項
		public bool IsRecordExpanded  {
			get { return IsExpandEnabled(uiExpandedFlag, UiExpand.Record); }
			set { uiExpandedFlag = EnableExpand(uiExpandedFlag, UiExpand.Record, value); OnPropertyChanged("IsRecordExpanded"); }
		}
		// 公私用模式的功能選項
		public bool IsWsExpanded  {
			get { return IsExpandEnabled(uiExpandedFlag, UiExpand.WS); }
			set { uiExpandedFlag = EnableExpand(uiExpandedFlag, UiExpand.WS, value); OnPropertyChanged("IsWsExpanded"); }
		}
		// 特製文件版面的功能選項
		public bool IsFormSpExpanded {
			get { return IsExpandEnabled(uiExpandedFlag, UiExpand.FormSp); }
			set { uiExpandedFlag = EnableExpand(uiExpandedFlag, UiExpand.FormSp, value); OnPropertyChanged("IsFormSpExpanded"); }
		}
		// 水平翻轉
		public bool IsFlipExpanded {
			get { return IsExpandEnabled(uiExpandedFlag, UiExpand.Flip); }
			set { uiExpandedFlag = EnableExpand(uiExpandedFlag, UiExpand.Flip, value); OnPropertyChanged("IsFlipExpanded"); }
		}


		/// <summary>
		/// 操作面板的展開或是收攏
		/// </summary>
		/// <param name="expand">展開為 true; 收攏為 false</param>
		public void ExpandUi(bool expand) {

			// Opens every panel or closes them all in one assignment, which also raises all the
			// panel notices.
			UiExpandedFlag = expand ? (int)UiExpand.All : (int)UiExpand.None;
		}
		/// <summary>
		/// 判斷功能旗標是否要開啟
		/// </summary>
		/// <param name="x"></param>
		/// <param name="y"></param>
		/// <returns></returns>
		private bool IsExpandEnabled(UiExpand x, UiExpand y) { return ((x & y) == y); }
		/// <summary>
		/// 設定功能旗標
		/// </summary>
		/// <param name="x"></param>
		/// <param name="y"></param>
		/// <param name="isEnabled"></param>
		/// <returns></returns>
		private UiExpand EnableExpand(UiExpand x, UiExpand y, bool isEnabled) {
			// Setting ORs the bit in. Clearing first masks with All, so bits outside All are
			// dropped, then removes the bit: Rotate|Color cleared of Color leaves Rotate.
			return isEnabled ? (x | y) : ((x & UiExpand.All) & ~y);
		}
		#endregion UI 相關
		#region 看圖畫面 ModelViewer
		/// <summary>
		/// 開啟舊影像的看圖畫面
		/// </summary>
		public ModelViewer MViewer { get; set; }
		/// <summary>
		/// 載入舊影像
		/// </summary>
		/// <param name="filename"></param>
		public void OpenPicture(string filename) {
			// A missing file is ignored and the current image stays in the viewer.
			if (!File.Exists(filename))
				return;
			string ext = Path.GetExtension(filename).ToLowerInvariant();
			BitmapSource bmpSrc = null;
			switch (ext) {
				case ".tif":
					// TIFF files are decoded by LibTiff rather than by the WPF decoder.
					bmpSrc = LibTiff.CreateSourceTiff(filename);
					break;
				case ".jp2":
					// JPEG 2000 is first converted to a temporary JPEG. The temp file can be
					// deleted right after loading because CreateImage reads all pixels into memory
					// at load time.
					string temp = ImageMagickConvertTemp(filename, ".jpg");
					if (string.IsNullOrEmpty(temp))
						return;
					bmpSrc = CreateImage(temp);
					if (File.Exists(temp))
						File.Delete(temp);
					break;
				default:
					// CreateImage returns null when decoding fails, and that null is still passed
					// on to the viewer.
					bmpSrc = CreateImage(filename);
					break;
			}
			MViewer.SetImage(bmpSrc, filename);
			// Forces a full garbage collection after each image is loaded.
			GC.Collect();
		}
		/// <summary>
		/// 依照 SelectedPhotoItem 顯示原始影像及條碼
		/// </summary>
		public void ViewPhotoData() { ViewPhotoData(SelectedPhotoItem); }
		/// <summary>
		/// 依照指定項目 PhotoData，顯示原始影像及條碼
		/// </summary>
		/// <param name="item"></param>
		public void ViewPhotoData(PhotoData item) {
			if (item == null) { return; }
			//移除已刪除的歷史影像
			if (!File.Exists(item.Filename)) {
				// A missing file triggers HistoryDelete, which removes every item marked
				// IsSelected, not only this one.
				HistoryDelete();
				return;
			}
			//載入影像並清除擴充圖層
			MViewer.ClearContent();
			OpenPicture(item.Filename);
			//顯示文字辨識(OCR)及條碼(BarCode)
			if (item.HasResult) {
				// Each result type that is present overwrites RecogPageIndex, so the viewer opens
				// on the last one found in the order barcode/QR 0, OCR 1, MICR 2, ID 3. A photo
				// with a barcode and OCR opens on page 1.
				MViewer.HasResult = true;
				MViewer.ClearResult();
				if (item.HasBarcode) {
					MViewer.SetBarcodeResult(item.BarResult);
					MViewer.HasBarcode = true;
					MViewer.RecogPageIndex = 0;
				}
				if (item.HasQRcode) {
					MViewer.SetQRcodeResult(item.QrResult);
					MViewer.HasBarcode = true;
					MViewer.RecogPageIndex = 0;
				}
				if (item.HasOcr) {
					MViewer.SetOcrResult(item.OcrResult, item.OcrRect);
					MViewer.HasOcr = true;
					MViewer.RecogPageIndex = 1;
				}
				if (item.HasMicr) {
					MViewer.MicrResult = item.MicrResult;
					MViewer.HasMicr = true;
					MViewer.RecogPageIndex = 2;
				}
				if (item.HasId) {
					MViewer.DataIDlist = item.IdResult;
					MViewer.HasId = true;
					MViewer.RecogPageIndex = 3;
				}
			} else {
				MViewer.DisableResult();
			}
		}

		/// <summary>
		/// 透過緩衝區的 BitmapImage 以檔案路徑載入影像
		/// </summary>
		/// <param name="filename">檔案路徑</param>
		/// <returns></returns>
		private BitmapImage CreateImage(string filename) {
			try {
				// OnLoad reads the whole file and releases it at once; IgnoreImageCache makes a
				// changed file at the same path load fresh; Freeze makes the bitmap read-only and
				// usable from other threads. On failure the message is shown and null is returned.
				BitmapImage bmpImage = new BitmapImage();
				bmpImage.BeginInit();
				bmpImage.UriSource = new Uri(filename);
				bmpImage.CacheOption = BitmapCacheOption.OnLoad;
				bmpImage.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
				bmpImage.EndInit();
				bmpImage.Freeze();
				return bmpImage;
			} catch(Exception ex) {
				MessageBox.Show(ex.Message);
				return null;
			}
		}
		/// <summary>
		/// 移除暫存記錄
		/// </summary>
		private void HistoryDelete() {
			// Deletes the selected files from disk and the list, then returns to the first tab,
			// leaves multi-select mode and clears the viewer.
			RemovePhotoDatas();
			SelectedTab = 0;
			IsPhotoMultiSelection = false;
			MViewer.ClearContent();
		}
		#endregion 看圖畫面
		#region 錄影(截圖)影像縮圖區 HistroyViewer
		/// <summary>
		/// 刪除所有暫存的影像
		/// </summary>
		public void DeleteAllFile() {
			// Removes only the selected items from the list; unlike RemovePhotoDatas, their files
			// stay on disk.
			foreach (PhotoData item in SelectedPhotoItems) {
				PhotoList.Remove(item);
			}
			RefreshPhotoCount();
			SelectedTab = 0;
			IsPhotoMultiSelection = false;
			MViewer.ClearContent();
		}
		/// <summary>
		/// 目前在歷史影像檢視區，由使用者確認的第幾幀影像(含)影像
		/// </summary>
		public int SelectedPhoto { get { return selectedPhoto; } set { selectedPhoto = value; OnPropertyChanged("SelectedPhoto"); } }
		/// <summary>
		/// 目前已選取的影像數量
		/// </summary>
		public int SelectedPhotoCount { get { return selectedPhotoCount; } private set { selectedPhotoCount = value; OnPropertyChanged("SelectedPhotoCount"); } }

		/// <summary>
		/// 目前在歷史影像檢視區，由使用者確認的影像項目(含)影像
		/// </summary>
		public PhotoData SelectedPhotoItem { get { return (selectedPhoto >= 0) ? PhotoList[selectedPhoto] : null; } set { SelectedPhoto = PhotoList.IndexOf(value); } }
		/// <summary>
		/// 陣列化 SelectedItems
		/// </summary>
		public PhotoData[] SelectedPhotoItems { get { return PhotoList.Where<PhotoData>(data => data.IsSelected).ToArray(); } }
		/// <summary>
		/// 依照使用者選取的影像，由數字小到大排序，轉換為檔案路徑的陣列
		/// </summary>
		public string[] SelectedPhotoFiles {
			get {
				// Every item is listed with its SelectedIndex, sorted on that number and filtered
				// to the selected ones. List.Sort is not stable, so items that share a number may
				// come out in either order.
				List<SelectPath> path = new List<SelectPath>();
				foreach (PhotoData d in PhotoList) {
					path.Add(new SelectPath(d.Filename, d.SelectedIndex, d.IsSelected));
				}
				path.Sort(delegate(SelectPath x, SelectPath y) { return x.Index.CompareTo(y.Index); });
				return path.Where<SelectPath>(data => data.IsSelected).Select<SelectPath, string>(data => data.Name).ToArray();
			}
		}
		/// <summary>
		/// 是否為影像複選模式
		/// </summary>
		public bool IsPhotoMultiSelection {
			get { return isPhotoMultiSelection; }
			set {
				isPhotoMultiSelection = value;
				// Keeps the list control's selection mode in step with the flag.
				PhotoMultiSelection = (isPhotoMultiSelection) ? SelectionMode.Multiple : SelectionMode.Single;
				OnPropertyChanged("IsPhotoMultiSelection");
			}
		}
		/// <summary>
		/// 歷史影像檢視區已選取影像的集合
		/// </summary>
		public SelectionMode PhotoMultiSelection { get { return photoMultiSelection; } set { photoMultiSelection = value; OnPropertyChanged("PhotoMultiSelection"); } }
		/// <summary>
		/// 歷史影像檢視區影像集合
		/// </summary>
		public ObservableCollection<PhotoData> PhotoList { get; set; }
		/// <summary>
		/// 將指定影像項目，加入歷史影像檢視區
		/// </summary>
		/// <param name="item"></param>
		public void AddPhotoData(PhotoData item) {
			// Adding a photo leaves multi-select mode first.
			if (isPhotoMultiSelection) {
				IsPhotoMultiSelection = false;
			}
			// A photo with the same path is replaced, only the first match is removed, and the new
			// item goes to the front as the newest.
			var result = PhotoList.Where(data => data.Filename == item.Filename);
			if (result.Count() > 0) {
				PhotoList.Remove(result.First());
			}
			PhotoList.Insert(0, item);
			//歷史記錄長度置限制
			if (PhotoList.Count > history_buff) {
				PhotoList.RemoveAt(PhotoList.Count - 1);
			}
		}
		/// <summary>
		/// 移除歷史影像檢視區 PhotoList 陣列中，IsSelected 為真的項目
		/// </summary>
		public void RemovePhotoDatas() {
			// Iterates a snapshot array, so removing from PhotoList inside the loop is allowed.
			// Each item leaves the list even if deleting its file fails; the error is shown and
			// the loop moves on.
			foreach (PhotoData item in SelectedPhotoItems) {
				PhotoList.Remove(item);
				try {
					if (File.Exists(item.Filename)) {
						File.Delete(item.Filename);
					}
				} catch (Exception ex) {
					MessageBox.Show(ex.Message);
				}
			}
			RefreshPhotoCount();
		}
		/// <summary>
		/// 重新計算已選擇影像的數量
		/// </summary>
		public void RefreshPhotoCount() {
			// Counts items marked IsSelected, which keeps SelectedPhotoCount in line after
			// removals.
			SelectedPhotoCount = PhotoList.Count(data => data.IsSelected);
		}
		/// <summary>
		/// 重新排序歷史影像檢視區的項目
		/// </summary>
		/// <param name="item">欲排序到另一個鄰近位置的項目</param>
		/// <param name="target">作為基準位置的原有項目</param>
		public void ArrangePhotoData(PhotoData item, PhotoData target) {
			// Moves item to just after target. Removal comes first so target's index is read after
			// the shift; if target is not in the list, IndexOf gives -1 and item goes to the
			// front.
			PhotoList.Remove(item);
			int index = PhotoList.IndexOf(target);
			PhotoList.Insert(index + 1, item);
		}
		/// <summary>
		/// 指定影像排序的編號
		/// </summary>
		/// <param name="data">指定的影像項目</param>
		/// <param name="selected">指定的影像項目是否為使用者所點選</param>
		/// <returns>事後影像存檔，要使用的編號</returns>
		public int SelectPhotoData(PhotoData data, bool selected) {
			// Returns the save-order number for an item whose selection changed. A newly selected
			// item without a number gets photoNext + 1, and photoNext moves up to it. An item
			// already numbered and still selected keeps its number. Deselecting an item that has
			// no number returns 0.
			int val = 0;
            if (selected && data.SelectedIndex == 0)
            {            
                return photoNext = photoNext + 1;
            }
            if (selected || data.SelectedIndex == 0)
            {
                return data.SelectedIndex;
            }
            // Deselecting a numbered item closes the gap: each higher number drops by one, and
            // photoNext becomes the highest number seen after shifting, the item's own unchanged
            // number included. Items 1,2,3 with 1 deselected become 2→1 and 3→2, photoNext = 2,
            // and 0 is returned. When SelectedPhoto is -1, every number and photoNext reset to 0.
            foreach (PhotoData item in PhotoList) {
					if (SelectedPhoto != -1) { //還有影像, 等待使用者指定影像儲存序號
						if (item.SelectedIndex > data.SelectedIndex) {
							item.SelectedIndex--;
						}
						if (val < item.SelectedIndex) {
							val = item.SelectedIndex;
						}
					} else { //所有影像都存完了
						item.SelectedIndex = 0;
						val = 0;
					}
			}
			photoNext = val;
			return 0;
		}

		#endregion 錄影(截圖)影像縮圖區 HistroyViewer
		#region 功能旗標
		// 擴充功能
		public bool IsFunExtendEnabled { get { return funEnable[0]; } }
		// A3 影像處理功能
		public bool IsFunA3VisionEnabled { get { return funEnable[1]; } }
		// 一般介面
		public bool IsFunUINormal { get { return !funEnable[2]; } }
		// 介面設定一
		public bool IsFunUISet1 { get { return funEnable[2]; } }
		// 自訂快速鍵
		public bool IsFunCustomHotkey { get { return funEnable[3]; } }
		// 縮放功能
		public bool IsFunZoomEnabled { get { return funEnable[4]; } }
		// 其他副檔名
		public bool IsFunExtendExt { get { return funEnable[6]; } }
		// 開發模式
		public bool IsFunDevelop { get { return funEnable[7]; } set { funEnable[7] = value; OnPropertyChanged("IsFunDevelop"); } }
		// 浮水印
		public bool IsFunWatermark { get { return funEnable[8]; } }
		// PDF
		public bool IsFunPDF { get { return funEnable[9]; } }
		// 多頁 Tiff
		public bool IsFunMultiTiff { get { return funEnable[10]; } }
		// 列印
		public bool IsFunPrint { get { return funEnable[11]; } }
		// 自動截取
		public bool IsFunAutoGrab { get { return funEnable[12]; } }
		// 影像黏貼
		public bool IsFunMerge { get { return funEnable[13]; } }
		// 強化模式
		public bool IsFunEnhance { get { return funEnable[14]; } }
		// 特製 PDF
		public bool IsFunPdfSp { get { return funEnable[15]; } }
		// OCR 匯出 II
		public bool IsFunOcrExportII { get { return funEnable[16]; } }
		// 日期資料夾
		public bool IsFunDateDirectory { get { return funEnable[17]; } }
		// 說明
		public bool IsFunHelpEnabled { get { return funEnable[18]; } }
		// 錄影
		public bool IsFunRecord { get { return funEnable[19]; } }
		// 解析度
		public bool IsFunResolution { get { return funEnable[20]; } }
		// 第二裝置
		public bool IsFun2ndDevice { get { return funEnable[21]; } }
		// Web 服務
		public bool IsFunWebService { get { return funEnable[22]; } }
		// 特製文件版面
		public bool IsFunSpecialForm { get { return funEnable[23]; } }
		// 檔名字首文件
		public bool IsFunFilePrefixDoc { get { return funEnable[24]; } }
		// 大頭照
		public bool IsFunMugshot { get { return funEnable[25]; } }
		// OCR 使用影像串流
		public bool IsFunOcrUseVideo { get { return funEnable[26]; } }
		// OCR 結果例外
		public bool IsFunOcrResultException { get { return funEnable[27]; } }
		// 測試控制項
		public bool IsTestControl { get { return funEnable[28]; } }
		// 水平翻轉
		public bool IsFlip { get { return funEnable[29]; } }
		// 書本掃描
		public bool IsScanBook { get { return funEnable[30]; } }
		#endregion 功能旗標
	}
}
