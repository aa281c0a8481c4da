/*
 * Builds the scanner's settings as a string-keyed table, loads it from INI files and saves it
 * back. It also exposes the bindable properties for OCR, the ID reader, barcode modes, export,
 * printing and ID-card OCR. InitializeConfig sets defaults in a fixed order: built-in values, then
 * version-specific overrides, then the default INI, then parsing a subset into typed fields, then
 * the user's config file. SaveConfig writes the same table back. Most property setters store a
 * backing field, push the change to videoInput when the device needs it, and raise change
 * notifications for every property derived from that field. PDF and TIFF export run on a
 * BackgroundWorker behind a progress dialog. ID-card OCR locates fields with an XML template, runs
 * OCR into a temporary XML file and normalizes each field's text by its rule code.
 */
using DaltaTix.VideoControl;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Threading;
using System.Xml;
using System.Drawing;
using System.Drawing.Imaging;
using CheckBox = System.Windows.Controls.CheckBox;
using ComboBox = System.Windows.Controls.ComboBox;
using DataFormats = System.Windows.Forms.DataFormats;
using FileDialog = System.Windows.Forms.FileDialog;
using MessageBox = System.Windows.MessageBox;
using Path = System.IO.Path;
using Point = System.Windows.Point;
using Rectangle = System.Drawing.Rectangle;
using Size = System.Windows.Size;
using TextBox = System.Windows.Controls.TextBox;


namespace DaltaTix {
    public partial class ViewModel : ViewModelBase {

        #region General

        /// <summary>
        /// Several values in the table come from other fields at the moment of the call
        /// (barcodeEncoding, selectedCodecIndex, the binary defaults, balance and others), so those
        /// fields must already hold their defaults. The typed fields are parsed before the user's
        /// ConfigPath file is read, so that file's values reach only the string table here.
        /// </summary>
        private void InitializeConfig(String section = "Main") {

            // DefaultEnhance must be created before the table is filled, because the EH_* entries
            // below are formatted from it; building it later would leave those lines reading a
            // null object.
            DefaultEnhance = new VideoControl.EnhanceParameter();
            DefaultEnhance.enhance = true;
            DefaultEnhance.hue = 0;
            DefaultEnhance.saturate = 10;
            DefaultEnhance.gain = 10;
            DefaultEnhance.contrast = 1;
            DefaultEnhance.gamma = 1;
            DefaultEnhance.sharp = 0;
            DefaultEnhance.sharpScale = 1;
            DefaultEnhance.smooth = 0;
            DefaultEnhance.smoothSigma = 0;
            DefaultEnhance.vignetting = 0;

            // A fresh dictionary is created on every call, and Dictionary.Add throws
            // ArgumentException on a repeated key, so each key below can appear only once. All
            // values are strings, and boolean flags are written as "1" or "0".
            ConfigParameter = new Dictionary<String, String>();
            ConfigParameter.Add("SaveFolder", DefaultFolder);
            ConfigParameter.Add("SaveFilename", "P");
            ConfigParameter.Add("SaveFormatIndex", "0");
            ConfigParameter.Add("SaveFormat", ".jpg");
            ConfigParameter.Add("BarcodeEnable", "0");
            ConfigParameter.Add("BarcodeEncoding", barcodeEncoding.ToString());
            ConfigParameter.Add("ColorMode", "0");
            ConfigParameter.Add("ColorPreview", "0");
            ConfigParameter.Add("CodecIndex", selectedCodecIndex.ToString());
            ConfigParameter.Add("CleanFinger", "0");
            ConfigParameter.Add("CFingerRed", cFingerRed.ToString());
            ConfigParameter.Add("CFingerBlue", cFingerBlue.ToString());
            ConfigParameter.Add("CFingerRange", cFingerRange.ToString());
            // The "0.00" format keeps two decimals in the current culture, so a distance of 1.5 is
            // stored as "1.50".
            ConfigParameter.Add("CFingerDistance", cFingerDistance.ToString("0.00"));
            ConfigParameter.Add("CorrectCurve", "0");
            ConfigParameter.Add("DeskewEnable", "0");
            ConfigParameter.Add("DeskewMethod", "0");
            ConfigParameter.Add("DeskewPReservX", "0");
            ConfigParameter.Add("DeskewPReservY", "0");
            ConfigParameter.Add("Device1st", string.Empty);
            ConfigParameter.Add("Device2nd", string.Empty);
            ConfigParameter.Add("Device3rd", string.Empty);
            ConfigParameter.Add("DeviceFilter", string.Empty);
            ConfigParameter.Add("DeviceFilterPass", "0");
            ConfigParameter.Add("FillBorderEnable", "0");
            ConfigParameter.Add("FillHoleEnable", "0");
            ConfigParameter.Add("FormSpecialIndex", "0");
            ConfigParameter.Add("GrabsMethod", "0");
            ConfigParameter.Add("GrabsIntervalTimer", "5");
            ConfigParameter.Add("GrabsIntervalSmart", "1");
            ConfigParameter.Add("IDFormIndex", selectedIdType.ToString());
            // The boolean is stored as "1" or "0", the same convention the parsing block reads
            // back.
            ConfigParameter.Add("IdReaderChecked", isIdReaderChecked ? "1" : "0");
            ConfigParameter.Add("MergeEnable", "0");
            ConfigParameter.Add("MergeMethod", "0");
            ConfigParameter.Add("MicrEnable", "0");
            ConfigParameter.Add("MugshotEnable", "0");
            ConfigParameter.Add("MugshotThreshold", mugshotValue.ToString());
            ConfigParameter.Add("OcrEnable", "0");
            ConfigParameter.Add("OcrLanguage", lang.ToString());
            ConfigParameter.Add("RecordFormat", selectedRecordFormatIndex.ToString());
            ConfigParameter.Add("RecordBitRateIndex", selectedBitRateIndex.ToString());
            ConfigParameter.Add("RemoveCentralLine", "0");
            ConfigParameter.Add("JpgLevel", "70");
            ConfigParameter.Add("TiffWithLzw", isTiffWithLzw ? "1" : "0");
            ConfigParameter.Add("HistoryExpand", "1"); // 历史记录展开为1，不展开为0
            ConfigParameter.Add("UiExpandFlag", UiExpandedFlag.ToString());
            ConfigParameter.Add("VisionLevel", "0"); // 兼容性等级
            ConfigParameter.Add("ThreadModel", "1"); // 线程模式
            ConfigParameter.Add("WMarkEnabled", "0");
            ConfigParameter.Add("WMarkContent", "");
            ConfigParameter.Add("WMarkTop", "0");
            ConfigParameter.Add("WMarkLeft", "0");
            ConfigParameter.Add("WMarkWidth", "1");
            ConfigParameter.Add("WMarkHeight", "1");
            ConfigParameter.Add("WMarkFont", "");
            ConfigParameter.Add("WMarkColor", "#FFFF0000");
            ConfigParameter.Add("WMarkSize", "50");
            ConfigParameter.Add("WMarkOpacity", "255");
            ConfigParameter.Add("WMarkAlign", "1");
            ConfigParameter.Add("WMarkImgPath", "");
            ConfigParameter.Add("WMarkImgTop", "0");
            ConfigParameter.Add("WMarkImgLeft", "0");
            ConfigParameter.Add("WMarkImgWidth", "1");
            ConfigParameter.Add("WMarkImgHeight", "1");
            ConfigParameter.Add("WMarkImgOpacity", "255");
            ConfigParameter.Add("WMergeAlign", "3");
            ConfigParameter.Add("AG_StableLow", "5");
            ConfigParameter.Add("AG_StableHigh", "5");
            ConfigParameter.Add("AG_CellNum", "16");
            ConfigParameter.Add("AG_CellSel", "5");
            ConfigParameter.Add("AG_CellLowB", "50");
            ConfigParameter.Add("AG_CellLowG", "120");
            ConfigParameter.Add("AG_IsBlackBoard", "1");
            ConfigParameter.Add("AR_Enabled", "0");
            ConfigParameter.Add("AR_Method", "4");
            ConfigParameter.Add("AR_M3Amount", "21");
            ConfigParameter.Add("AR_M2Amount", "8");
            ConfigParameter.Add("AR_M2Resize", "5");
            ConfigParameter.Add("AR_FirstArea", "145.00");
            ConfigParameter.Add("AR_SecondArea", "312.00");
            ConfigParameter.Add("Rotate", "0");// 0:无旋转  1:顺时针  2:逆时针
            ConfigParameter.Add("DPI_X", "0");
            ConfigParameter.Add("DPI_Y", "0");
            // Fractional values use two decimals and integer thresholds use plain ToString; the
            // parsing block reads them back with Convert.ToSingle and Convert.ToInt16.
            ConfigParameter.Add("BI_CreanRate", defaultBinaryRate.ToString("0.00"));
            ConfigParameter.Add("BI_ThresholdLow", defaultBinaryLow.ToString());
            ConfigParameter.Add("BI_ThresholdHigh", defaultBinaryHigh.ToString());
            ConfigParameter.Add("BI_ShadowX", defaultBinaryX.ToString());
            ConfigParameter.Add("BI_ShadowY", defaultBinaryY.ToString());
            // *** 色彩优化默认参数-20160202
            ConfigParameter.Add("EH_Enable", DefaultEnhance.enhance ? "1" : "0");
            ConfigParameter.Add("EH_Hue", DefaultEnhance.hue.ToString());
            ConfigParameter.Add("EH_Saturate", DefaultEnhance.saturate.ToString());
            ConfigParameter.Add("EH_Gain", DefaultEnhance.gain.ToString());
            // String.Format with {0:0.00} gives the same two-decimal text as ToString("0.00"), so
            // a contrast of 1 is stored as "1.00".
            ConfigParameter.Add("EH_Contrast", String.Format("{0:0.00}", DefaultEnhance.contrast));
            ConfigParameter.Add("EH_Gamma", String.Format("{0:0.00}", DefaultEnhance.gamma));
            ConfigParameter.Add("EH_Sharp", DefaultEnhance.sharp.ToString());
            ConfigParameter.Add("EH_SharpScale", String.Format("{0:0.00}", DefaultEnhance.sharpScale));
            ConfigParameter.Add("EH_Smooth", DefaultEnhance.smooth.ToString());
            ConfigParameter.Add("EH_SmoothSigma", String.Format("{0:0.00}", DefaultEnhance.smoothSigma));
            ConfigParameter.Add("EH_Vignetting", DefaultEnhance.vignetting.ToString());
            ConfigParameter.Add("FTP_Host", isFtpHost);
            ConfigParameter.Add("FTP_IP", isFtpIp);
            ConfigParameter.Add("FTP_Account", isAccount);
            ConfigParameter.Add("LED_Index", isLedIndex.ToString());
            ConfigParameter.Add("LED_Index2", isLedIndex2.ToString());
            //Balance
            ConfigParameter.Add("EH_AutoWhiteBalance", balance.autoWhiteBalance ? "1" : "0");
            ConfigParameter.Add("EH_Red", balance.red.ToString());
            ConfigParameter.Add("EH_Blue", balance.blue.ToString());
            ConfigParameter.Add("EH_Green", balance.green.ToString());
            ConfigParameter.Add("SaveFileRule", isSaveFileRule.ToString());
            ConfigParameter.Add("SaveFile", saveFile ? "1" : "0");
            ConfigParameter.Add("SelectedMaskType", selectedMaskType.ToString());//遮罩
            ConfigParameter.Add("DigitalScale", IsFovMea ? "1" : "0");
            ConfigParameter.Add("RGBFilter", IsRGBFilterChecked ? "1" : "0");
            ConfigParameter.Add("WRGBFilterColor", wRGBFilterColor.ToString());
            ConfigParameter.Add("WRGBFilterOpacity", wRGBFilterOpacity.ToString());
            ConfigParameter.Add("NewBackgroundRemoval", IsNewBackRemovalChecked ? "1" : "0");
            ConfigParameter.Add("NewBackgroundRemovalThreshold", String.Format("{0:0.00}", nThreshold));
            ConfigParameter.Add("NewBackgroundRemovalThreshold2", String.Format("{0:0.00}", nThresholdB));
            ConfigParameter.Add("DoScanBook", IsScanBookChecked ? "1" : "0");
            ConfigParameter.Add("ScanBookMethod", scanBookMethod.ToString());
            ConfigParameter.Add("ScanBookMethodLR", ScanBookMethodLR ? "1" : "0");
            ConfigParameter.Add("ScanBookMethodRL", ScanBookMethodRL ? "1" : "0");
            ConfigParameter.Add("DoHoughDeskew", IsHoughDeskewChecked ? "1" : "0");
            ConfigParameter.Add("HoughDeskewMethod", houghDeskewMethod.ToString());
            ConfigParameter.Add("HoughDeskewMethodBK", HoughDeskewMethodBK ? "1" : "0");
            ConfigParameter.Add("HoughDeskewMethodWh", HoughDeskewMethodWh ? "1" : "0");
            ConfigParameter.Add("OcrLanguage2", selectedLangIndex.ToString());
            ConfigParameter.Add("CloudEyeServer", "203.0.113.10:7000");

            // *** 根据版本获取相关参数
            switch (version) {
                // The enhance flag is changed both on DefaultEnhance and in the EH_Enable string,
                // so the object and the table agree before the INI files are read.
                case 6:
                    DefaultEnhance.enhance = false;
                    ConfigParameter["EH_Enable"] = "0";
                    ConfigParameter["AG_IsBlackBoard"] = "0";
                    ConfigParameter["AG_CellLowG"] = "150";
                    ConfigParameter["GrabsIntervalSmart"] = "3";
                    break;
                case 7:
                    DefaultEnhance.enhance = false;
                    ConfigParameter["EH_Enable"] = "0";
                    break;
                // Version 15 switches several features on by default. These are only defaults:
                // values found in the INI files loaded next replace them.
                case 15:
                    ConfigParameter["BarcodeEnable"] = "2";
                    ConfigParameter["DeskewEnable"] = "1"; // 自适应扭正
                    ConfigParameter["GrabsIntervalSmart"] = "2"; // 智能连拍
                    ConfigParameter["GrabsMethod"] = "1"; // 智能连拍
                    break;
            }

            // The default INI is read into the table before parsing, so the typed fields below
            // take their starting values from it rather than from the built-in strings alone.
            IniTool.LoadINI(section, ConfigParameter, defaultINI);

            #region  加载默认参数
            // Each entry is converted only when it is non-empty, so a blank value keeps the
            // field's current value. A bad entry, such as "abc" or "40000" for an Int16 (range
            // -32768 to 32767), throws. The remaining conversions are then skipped, the earlier
            // assignments stay in place, and the message is shown.
            try {
                if (!String.IsNullOrEmpty(ConfigParameter["BI_CreanRate"]))
                    defaultBinaryRate = Convert.ToSingle(ConfigParameter["BI_CreanRate"]);
                if (!String.IsNullOrEmpty(ConfigParameter["BI_ThresholdLow"]))
                    defaultBinaryLow = Convert.ToInt16(ConfigParameter["BI_ThresholdLow"]);
                if (!String.IsNullOrEmpty(ConfigParameter["BI_ThresholdHigh"]))
                    defaultBinaryHigh = Convert.ToInt16(ConfigParameter["BI_ThresholdHigh"]);
                if (!String.IsNullOrEmpty(ConfigParameter["BI_ShadowX"]))
                    defaultBinaryX = Convert.ToInt16(ConfigParameter["BI_ShadowX"]);
                if (!String.IsNullOrEmpty(ConfigParameter["BI_ShadowY"]))
                    defaultBinaryY = Convert.ToInt16(ConfigParameter["BI_ShadowY"]);
                if (!String.IsNullOrEmpty(ConfigParameter["EH_Enable"]))
                    DefaultEnhance.enhance = ConfigParameter["EH_Enable"].Equals("1");
                if (!String.IsNullOrEmpty(ConfigParameter["EH_Hue"]))
                    DefaultEnhance.hue = Convert.ToInt16(ConfigParameter["EH_Hue"]);
                if (!String.IsNullOrEmpty(ConfigParameter["EH_Saturate"]))
                    DefaultEnhance.saturate = Convert.ToInt16(ConfigParameter["EH_Saturate"]);
                if (!String.IsNullOrEmpty(ConfigParameter["EH_Gain"]))
                    DefaultEnhance.gain = Convert.ToInt16(ConfigParameter["EH_Gain"]);
                if (!String.IsNullOrEmpty(ConfigParameter["EH_Contrast"]))
                    DefaultEnhance.contrast = Convert.ToSingle(ConfigParameter["EH_Contrast"]);
                if (!String.IsNullOrEmpty(ConfigParameter["EH_Gamma"]))
                    DefaultEnhance.gamma = Convert.ToSingle(ConfigParameter["EH_Gamma"]);
                if (!String.IsNullOrEmpty(ConfigParameter["EH_Sharp"]))
                    DefaultEnhance.sharp = Convert.ToInt16(ConfigParameter["EH_Sharp"]);
                if (!String.IsNullOrEmpty(ConfigParameter["EH_SharpScale"]))
                    DefaultEnhance.sharpScale = Convert.ToSingle(ConfigParameter["EH_SharpScale"]);
                if (!String.IsNullOrEmpty(ConfigParameter["EH_Smooth"]))
                    DefaultEnhance.smooth = Convert.ToInt16(ConfigParameter["EH_Smooth"]);
                if (!String.IsNullOrEmpty(ConfigParameter["EH_SmoothSigma"]))
                    DefaultEnhance.smoothSigma = Convert.ToSingle(ConfigParameter["EH_SmoothSigma"]);
                if (!String.IsNullOrEmpty(ConfigParameter["EH_Vignetting"]))
                    DefaultEnhance.vignetting = Convert.ToSingle(ConfigParameter["EH_Vignetting"]);
                if (!String.IsNullOrEmpty(ConfigParameter["EH_AutoWhiteBalance"]))
                    balance.autoWhiteBalance = ConfigParameter["EH_AutoWhiteBalance"].Equals("0");
                if (!String.IsNullOrEmpty(ConfigParameter["EH_Red"]))
                    balance.red = Convert.ToInt16(ConfigParameter["EH_Red"]);
                if (!String.IsNullOrEmpty(ConfigParameter["EH_Blue"]))
                    balance.blue = Convert.ToInt16(ConfigParameter["EH_Blue"]);
                if (!String.IsNullOrEmpty(ConfigParameter["EH_Green"]))
                    balance.green = Convert.ToInt16(ConfigParameter["EH_Green"]);
            }
            catch (Exception ex)
            {
                // The exception is reported and swallowed, so startup carries on with whatever
                // values were parsed before the failure.
                MessageBox.Show(ex.Message);
            }
            #endregion

            // The user's config file is read last, so its values override both the built-in and
            // the default-INI values in the string table.
            IniTool.LoadINI(section, ConfigParameter, ConfigPath);
        }

        /// <summary>
        /// Rebuilds the device property table. Most entries start empty, while the field-of-view
        /// sizes come from their defaults with two decimals and the mirror flags are stored as "1"
        /// or "0".
        /// </summary>
        private void InitializeProperty() {
            DicPropertices = new Dictionary<String, String>();
            DicPropertices.Add("Resolution", "");
            DicPropertices.Add("VC_View", "");
            DicPropertices.Add("VC_Slope", "");
            DicPropertices.Add("VC_Scroll", "");
            DicPropertices.Add("VC_Zoom", "");
            DicPropertices.Add("VC_Exposure", "");
            DicPropertices.Add("VC_Aperture", "");
            DicPropertices.Add("VC_Focus", "");
            DicPropertices.Add("VC_ExposureAuto", "");
            DicPropertices.Add("VC_ApertureAuto", "");
            DicPropertices.Add("VC_FocusAuto", "");
            DicPropertices.Add("VP_Brightness", "");
            DicPropertices.Add("VP_Contrast", "");
            DicPropertices.Add("VP_Hue", "");
            DicPropertices.Add("VP_Saturate", "");
            DicPropertices.Add("VP_Sharpness", "");
            DicPropertices.Add("VP_Gamma", "");
            DicPropertices.Add("VP_ColorCorrection", "");
            DicPropertices.Add("VP_WB", "");
            DicPropertices.Add("VP_BLC", "");
            DicPropertices.Add("VP_Gain", "");
            DicPropertices.Add("VP_WBAuto", "");
            DicPropertices.Add("NI_CustomExposure", "");
            DicPropertices.Add("NI_ExposureValue", "");
            DicPropertices.Add("NI_ExpLow", "");
            DicPropertices.Add("NI_ExpHigh", "");
            DicPropertices.Add("HDR_Enabled", "");
            DicPropertices.Add("HDR_CtrlIndex", "");
            DicPropertices.Add("HDR_Value1", "");
            DicPropertices.Add("HDR_Value2", "");
            DicPropertices.Add("HDR_Value3", "");
            DicPropertices.Add("HDR_Delay", "");
            DicPropertices.Add("BackgroundRemoval", "");
            DicPropertices.Add("FOV_X", String.Format("{0:0.00}", DefaultFovX));
            DicPropertices.Add("FOV_Y", String.Format("{0:0.00}", DefaultFovY));
            DicPropertices.Add("FOV2_X", String.Format("{0:0.00}", Default2FovX));
            DicPropertices.Add("FOV2_Y", String.Format("{0:0.00}", Default2FovY));
            DicPropertices.Add("FOVA4_Size", FOVA4.ToString());
            DicPropertices.Add("FOVA3_Size", FOVA3.ToString());
            DicPropertices.Add("Mirror_Hor", IsFlipX ? "1" : "0");
            DicPropertices.Add("Mirror_Ver", IsFlipY ? "1" : "0");
        }

        /// <summary>
        /// Does nothing until InitializeConfig has created the table, so an early call cannot write
        /// an empty file.
        /// </summary>
        public void SaveConfig(String section = "Main") {
            if (ConfigParameter != null)
                IniTool.SaveINI(section, ConfigParameter, ConfigPath);
        }

        /// <summary>
        /// Writes the same table under the given section to any path instead of ConfigPath.
        /// </summary>
        public void SaveConfig(String section, String path) {
            if (ConfigParameter != null)
                IniTool.SaveINI(section, ConfigParameter, path);
        }

        #endregion

        #region Extend

        /// <summary> extend可执行程序路径 </summary>
        public String ExeExtend { get { return exeExtend; } }

        /// <summary> 运行图像处理程序 </summary>
        public void RunImgExtend(string filename) {
            // The image path is passed in a single argument of the form "/f=<path>", for example
            // "/f=D:\out\P1.jpg".
            RunProcess(exeExtend, string.Format("/f={0}", filename));
        }

        #endregion

        #region Re-Read

        /// <summary>
        /// When the ID reader is being turned on and IsFunOcrResultException is set, OCR is tested
        /// on a sample image first. An empty OCR result shows the error dialog and forces the value
        /// to false.
        /// </summary>
        public Boolean IsIdReaderChecked
        {
            get { return isIdReaderChecked; }
            set {
                if (value && IsFunOcrResultException)
                {
                    ////调用OCR功能测试该license
                    string fileHello = System.IO.Path.Combine(startupPath, "helloworld.jpg");
                    // The sample image is looked up next to the program, under startupPath.
                    String result = videoInput.DoOCR(fileHello, 0);
                    ////OCR返回值为空，则不支持该功能
                    if (String.IsNullOrEmpty(result))
                    {
                        var msg = new CustomDialog(ocrResultException, false) { Owner = ParentWin };
                        msg.ShowDialog();
                        // Replacing value before it is stored makes both the field and the
                        // notification below reflect the refused state.
                        value = false;
                    }
                }
                isIdReaderChecked = value;
                // The ID reader excludes OCR and merging: turning it on unchecks and disables
                // both. Turning it off only re-enables them and leaves them unchecked.
                if (isIdReaderChecked) {
                    // This goes through the isOcrChecked property, so the UI is notified; with
                    // false the OCR test is skipped.
                    isOcrChecked = false;
                    isOcrEnabled = false;
                    IsMergeEnabled = false;
                    IsMergeChecked = false;
                }
                else {
                    isOcrEnabled = true;
                    IsMergeEnabled = true;
                }
                OnPropertyChanged("IsIdReaderChecked");
            }
        }

        /// <summary>
        /// The stored value is used later as the index into fileOcrXml when DoIdOCR picks an ID
        /// template.
        /// </summary>
        public int SelectedIdType {
            get { return selectedIdType; }
            set {
                selectedIdType = value;
                OnPropertyChanged("SelectedIdType");
            }
        }

        #endregion

        #region OCR

        /// <summary>
        /// Uses the same sample-image OCR test as IsIdReaderChecked: when turning on is refused,
        /// the dialog is shown and the property stays false.
        /// </summary>
        public Boolean isOcrChecked { get { return _isOcrChecked; } set { if (value && IsFunOcrResultException) {
                                                                            ////调用OCR功能测试该license
                                                                            string fileHello = System.IO.Path.Combine(startupPath, "helloworld.jpg");
                                                                            String result = videoInput.DoOCR(fileHello, 0);
                                                                            ////OCR返回值为空，则不支持该功能
                                                                            if (String.IsNullOrEmpty(result))
                                                                            {
                                                                                var msg = new CustomDialog(ocrResultException, false) { Owner = ParentWin };
                                                                                msg.ShowDialog();
                                                                                value = false;
                                                                            }
                                                                        }
                                                                        _isOcrChecked = value; OnPropertyChanged("isOcrChecked"); } }
        public Boolean isOcrEnabled { get { return _isOcrEnabled; } set { _isOcrEnabled = value; OnPropertyChanged("isOcrEnabled"); } }

        /// <summary>
        /// Raises the three isOcrLang flags as well, because each is computed from _ocrLang and a
        /// radio button bound to it would not refresh otherwise.
        /// </summary>
        public Int32 ocrLang { get { return _ocrLang; } set { _ocrLang = value; OnPropertyChanged("ocrLang"); OnPropertyChanged("isOcrLang0"); OnPropertyChanged("isOcrLang1"); OnPropertyChanged("isOcrLang2"); } }
        /// <summary>
        /// The setter acts only on true, so when a radio button is unchecked as another is checked,
        /// the language set by the new button is kept. A language outside 0 to 2 leaves all three
        /// flags false.
        /// </summary>
        public Boolean isOcrLang0 { get { return _ocrLang == 0; } set { if (value) ocrLang = 0; } }
        public Boolean isOcrLang1 { get { return _ocrLang == 1; } set { if (value) ocrLang = 1; } }
        public Boolean isOcrLang2 { get { return _ocrLang == 2; } set { if (value) ocrLang = 2; } }
        #endregion

        #region FormSpecial

        public List<String> FormSpList { get; set; }

        /// <summary>
        /// In realtime barcode mode, changing the form discards the preview barcodes and the
        /// barcode list collected so far.
        /// </summary>
        public int SelectedFormSpIndex {
            get { return selectedFormSpIndex; }
            set {
                selectedFormSpIndex = value;
                if (IsBarcodeRealtime) {
                    previewBarcodes = null;
                    ClearBarcodeList();
                }
                OnPropertyChanged("SelectedFormSpIndex");
            }
        }

        public String FormSpecialName {
            get { return formSpecialName; }
            set { formSpecialName = value; OnPropertyChanged("FormSpecialName"); }
        }

        #endregion

        #region GrabButton
        
        /// <summary>
        /// The LZW choice is passed to videoInput at once, not only saved with the settings.
        /// </summary>
        public bool IsTiffWithLzw {
            get { return isTiffWithLzw; }
            set { isTiffWithLzw = value; videoInput.SetTiffLzw(isTiffWithLzw); OnPropertyChanged("IsTiffWithLzw"); }
        }
        #endregion

        #region Save


        /// <summary>
        /// Backing field for the bindable property below; it starts unchecked.
        /// </summary>
        bool isDeleteAllFileCheck = false;

        public bool IsDeleteAllFileCheck {
            get { return isDeleteAllFileCheck; }
            set {
                isDeleteAllFileCheck = value; OnPropertyChanged("IsDeleteAllFileCheck");
            }
        }

        /// <summary> 保存为PDF </summary>
        public void SavePhotoDataAsPDF() {
            // Returns without a dialog when no photo is selected, and writes nothing when the save
            // dialog yields an empty or null path.
            var files = SelectedPhotoFiles;
            if (files == null || files.Length <= 0)
                return;
            String target = SaveFileDialog(".pdf");
            if (!String.IsNullOrEmpty(target))
                SaveAsPDF(files, target);
        }

        /// <summary>
        /// Unlike SavePhotoDataAsPDF, the output name comes from GetNextFilename instead of a save
        /// dialog, so the user only picks the input files.
        /// </summary>
        public void SaveOpenFileAsPDF() {
            var files = OpenFilesDialog();
            if (files != null) {
                var target = GetNextFilename(".pdf");
                SaveAsPDF(files, target);
            }
        }

        /// <summary>
        /// Clears the single selection, switches to multi-selection and marks every photo selected
        /// so that SelectedPhotoFiles returns the whole list. It then writes the PDF and calls
        /// DeleteAllFile.
        /// </summary>
        public void SaveAllPhotoDataAsPDF() {
            SelectedPhoto = -1;
            if (!IsPhotoMultiSelection) {
                IsPhotoMultiSelection = true;
            }
            for (int i = PhotoList.Count - 1; i >= 0; i--) {
                PhotoData pData = PhotoList[i];
                pData.IsSelected = true;
            }
            var files = SelectedPhotoFiles;
            // With no files it returns here, before DeleteAllFile, so an empty list deletes
            // nothing.
            if (files == null || files.Length <= 0)
                return;
            String target = GetNextFilename(".pdf");
            if (!String.IsNullOrEmpty(target))
                SaveAsPDF(files, target);
            DeleteAllFile();
            SelectedPhoto = -1;
        }


        /// <summary>
        /// The work runs on a BackgroundWorker. CreatePdf reports progress through
        /// worker.ReportProgress, and its completion delegate puts the success text and the target
        /// path, on two lines, into e.Result for the progress dialog.
        /// </summary>
        public void SaveAsPDF(String[] files, String target) {
            BackgroundWorker worker = new BackgroundWorker();
            worker.WorkerReportsProgress = true;
            worker.DoWork += new DoWorkEventHandler((s, e) => {
                // e.Result is set only if CreatePdf calls the completion delegate.
                ITextSharp.CreatePdf(target, files, worker.ReportProgress, delegate() { e.Result = String.Format("{0}\n{1}", STRING_PdfSuccess, target); });
            });
            ProgressDialog.RunProgress(worker, STRING_Processing + "...");
        }

        /// <summary>
        /// The TIFF counterpart of SaveOpenFileAsPDF: the user picks the input files and the output
        /// name is generated.
        /// </summary>
        public void SaveOpenFileAsTiff() {
            var files = OpenFilesDialog();
            if (files != null) {
                var target = GetNextFilename(".tif");
                SaveAsTiff(files, target);
            }
        }

        /// <summary>
        /// Follows the same select-all, convert, then DeleteAllFile sequence as
        /// SaveAllPhotoDataAsPDF, writing a multi-page TIFF instead.
        /// </summary>
        public void SaveAllPhotoDataAsTiff() {
            SelectedPhoto = -1;
            if (!IsPhotoMultiSelection) {
                IsPhotoMultiSelection = true;
            }
            for (int i = PhotoList.Count - 1; i >= 0; i--) {
                PhotoData pData = PhotoList[i];
                pData.IsSelected = true;
            }
            var files = SelectedPhotoFiles;
            if (files == null || files.Length <= 0)
                return;
            String target = GetNextFilename(".tif");
            if (!String.IsNullOrEmpty(target))
                SaveAsTiff(files, target);
            DeleteAllFile();
            SelectedPhoto = -1;
        }

        /// <summary> 保存为TIFF </summary>
        public void SavePhotoDataAsTiff() {
            // Returns early on an empty selection, and skips writing when the save dialog gives no
            // path.
            var files = SelectedPhotoFiles;
            if (files == null || files.Length <= 0)
                return;
            String target = SaveFileDialog(".tif");
            if (!String.IsNullOrEmpty(target))
                SaveAsTiff(files, target);
        }

        /// <summary>
        /// Same worker pattern as SaveAsPDF, but the conversion is done by videoInput.JpegToTiff
        /// and the result message uses the TIFF success text.
        /// </summary>
        public void SaveAsTiff(String[] files, String target) {
            BackgroundWorker worker = new BackgroundWorker();
            worker.WorkerReportsProgress = true;
            worker.DoWork += new DoWorkEventHandler((s, e) => {
                videoInput.JpegToTiff(files, target, worker.ReportProgress, delegate() { e.Result = String.Format("{0}\n{1}", STRING_TiffSuccess, target); });
            });
            ProgressDialog.RunProgress(worker, STRING_Processing + "...");
        }

        #endregion

        #region Print

        /// <summary>
        /// Must be assigned before PrintPhotoData or PrintOpenFiles is called, since both hand it
        /// the files to print.
        /// </summary>
        public ModelPrint MPrint { get; set; }

        /// <summary>
        /// The selected photos are handed to MPrint before the print dialog opens; an empty
        /// selection opens no dialog.
        /// </summary>
        public void PrintPhotoData() {
            var files = SelectedPhotoFiles;
            if (files == null || files.Length <= 0)
                return;
            MPrint.SetPrintFile(files);
            ShowPrintDialog();
        }

        public void PrintOpenFiles() {
            var files = OpenFilesDialog();
            if (files != null) {
                MPrint.SetPrintFile(files);
                ShowPrintDialog();
            }
        }

        #endregion

        #region Barcode

        public bool IsMicrChecked {
            get { return isMicrChecked; }
            set {
                isMicrChecked = value;
                OnPropertyChanged("IsMicrChecked");
            }
        }

        /// <summary>
        /// The value is a Windows code page and is pushed to videoInput for QR-code decoding. The
        /// three radio flags are refreshed because each one compares against this number.
        /// </summary>
        public int BarcodeEncoding {
            get { return barcodeEncoding; }
            set {
                barcodeEncoding = value;
                videoInput.SetQRcodeEncoding(barcodeEncoding);
                OnPropertyChanged("BarcodeEncoding");
                OnPropertyChanged("IsBarcodeUTF8");
                OnPropertyChanged("IsBarcodeGBK");
                OnPropertyChanged("IsBarcodeBIG5");
            }
        }
        /// <summary>
        /// True when the code page is 65001 (UTF-8); the GBK and Big5 flags below compare against
        /// 936 and 950.
        /// </summary>
        public bool IsBarcodeUTF8 {
            get { return barcodeEncoding == 65001; }
            set { BarcodeEncoding = 65001; }
        }

        public bool IsBarcodeGBK {
            get { return barcodeEncoding == 936; }
            set { BarcodeEncoding = 936; }
        }

        public bool IsBarcodeBIG5 {
            get { return barcodeEncoding == 950; }
            set { BarcodeEncoding = 950; }
        }

        /// <summary>
        /// 0 turns barcode reading off, 1 turns on device barcode and QR reading, and 2 scans
        /// preview frames through frameCallback. Leaving mode 2 removes the callback and clears any
        /// preview results.
        /// </summary>
        public int BarcodeScanMethod {
            get { return barcodeScanMethod; }
            set {
                barcodeScanMethod = value;
                // Device barcode and QR reading are on only in mode 1; mode 2 depends on the frame
                // callback instead.
                videoInput.SetDeviceBarcode(IsBarcodeChecked);
                videoInput.SetDeviceQRcode(IsBarcodeChecked);
                if (IsBarcodeRealtime)
                    videoInput.SetFrameCallback(frameCallback);
                else {
                    videoInput.SetFrameCallback(null);
                    previewBarcodes = null;
                    ClearBarcodeList();
                }
                OnPropertyChanged("BarcodeScanMethod");
                // Both boolean views are computed from barcodeScanMethod, so they are notified
                // along with it.
                OnPropertyChanged("IsBarcodeChecked");
                OnPropertyChanged("IsBarcodeRealtime");
            }
        }

        public bool IsBarcodeChecked {
            get { return barcodeScanMethod == 1; }
            // Assigning false always sets mode 0, so unchecking this box also turns off realtime
            // mode if it was active.
            set { BarcodeScanMethod = value ? 1 : 0; }
        }

        public bool IsBarcodeRealtime {
            get { return barcodeScanMethod == 2; }
            // The same applies here: false sets mode 0 whichever mode was active.
            set { BarcodeScanMethod = value ? 2 : 0; }
        }
        #endregion

        public Int32 FormSpecialIndex { get; set; }
        public Int32 FormSpecialCount { get; set; }

        /// <summary>
        /// Picks the OCR template for the current ID type from fileOcrXml by selectedIdType.
        /// </summary>
        public ViewModel.DataID[] DoIdOCR(String filename) {
            return DoIdOCR(filename, fileOcrXml[selectedIdType]);
        }

        public ViewModel.DataID[] DoIdOCR(String filename, String fileXml) {
            // Returns null without running OCR when either the template or the image file is
            // missing.
            if (!File.Exists(fileXml)) return null;
            if (!File.Exists(filename)) return null;
            // The working file goes to the temp folder under a name built from the current time to
            // the second.
            string fileOcrAfterLocate = Path.Combine(Path.GetTempPath(), String.Format("NI{0:yyyyMMddhhmmss}.xml", DateTime.Now));
            // Field locating writes a located copy of the template to the temp file; OCR then
            // reads that file and overwrites it in place with the recognized text.
            ModiOcr.modiLocateXml(fileXml, fileOcrAfterLocate, filename);
            ModiOcr.modiOcrXml(fileOcrAfterLocate, fileOcrAfterLocate);
            var datas = LoadXmlResult(fileOcrAfterLocate);
            // The temp file is deleted once its results are loaded into memory.
            if (File.Exists(fileOcrAfterLocate))
                File.Delete(fileOcrAfterLocate);
            return datas;
        }

        /// <summary>
        /// Reads the Template/Fields element and returns one DataID per child, keyed by the element
        /// name. The text comes from the OCR attribute, or is empty if that attribute is absent,
        /// and is reshaped by the Rule attribute. A missing Rule counts as "0", which keeps the
        /// text unchanged.
        /// </summary>
        private ViewModel.DataID[] LoadXmlResult(String xmlPath) {
            if (!File.Exists(xmlPath)) return null;
            var xmlStr = File.ReadAllText(xmlPath, Encoding.UTF8);

            var xml = new XmlDocument();
            xml.LoadXml(xmlStr);
            var root = xml.SelectSingleNode("Template/Fields");
            if (root == null) return null;
            // The field count is only a capacity hint; birth-date parts are left out and one
            // combined date entry may be added at the end.
            var datas = new List<DataID>(root.ChildNodes.Count);
            // Date parts default to "1", so a template with only a year field yields a date with
            // month and day 1.
            string year = "1";
            string month = "1";
            string day = "1";
            bool hasBirthDate = false;
            foreach (XmlNode node in root) {
                var attOcr = node.Attributes["OCR"];
                var attRule = node.Attributes["Rule"];
                var text = attOcr != null ? attOcr.Value : String.Empty;
                var rule = attRule != null ? attRule.Value.ToString() : "0";
                switch (rule) {
                    case "1": {
                            // The male character is checked first, so text containing both
                            // characters gives the male value; text with neither becomes empty.
                            if (text.Contains('男')) {
                                text = "男";
                            }
                            else if (text.Contains('女')) {
                                text = "女";
                            }
                            else {
                                text = String.Empty;
                            }
                            break;
                        }
                    case "2": {//只保留数字
                            // Removes every non-digit character, so "No. 12-34" becomes "1234".
                            text = Regex.Replace(text, "[^0-9]", "");
                            break;
                        }
                    case "3": {//转成大写
                            text = text.ToUpper();
                            break;
                        }
                    case "10": {//标准化民族输出，含有“族”字
                            // The first raceTable entry found inside the text replaces it, so the
                            // order of the table decides ties. If none matches, the OCR text is
                            // kept as it is.
                            foreach (String race in raceTable) {
                                if (text.Contains(race)) {
                                    text = race;
                                    break;
                                }
                            }
                            break;
                        }
                    case "20": {
                            // Rules 20, 21 and 22 keep only digits and save them as the year,
                            // month or day. For example, year text "1990年" becomes "1990".
                            text = Regex.Replace(text, "[^0-9]", "");
                            year = text;
                            hasBirthDate = true;
                            // continue skips the Add below, so the date parts never appear as
                            // separate fields.
                            continue;
                        }
                    case "21": {
                            text = Regex.Replace(text, "[^0-9]", "");
                            month = text;
                            hasBirthDate = true;
                            continue;
                        }
                    case "22": {
                            text = Regex.Replace(text, "[^0-9]", "");
                            day = text;
                            hasBirthDate = true;
                            continue;
                        }
                }
                // The element name becomes the field key, so the template's element names are the
                // keys the caller sees.
                datas.Add(new ViewModel.DataID(node.Name, text));
            }
            if (hasBirthDate) {
                // The combined date is added after every other field, wherever its parts appear in
                // the template. With year "1990", day "5" and no month field, it reads 1990年1月5日.
                datas.Add(new ViewModel.DataID("出生", String.Format("{0}年{1}月{2}日", year, month, day)));
            }
            return datas.ToArray();
        }

    }
}
