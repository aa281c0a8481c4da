/*
 * Converts one device section's settings from a shared string table, DicPropertices, into typed
 * values on videoInput and the bound view-model properties, and also deletes parameter folders,
 * zips the selected photos and opens image files into PhotoData items. ReloadNewProperty must run
 * before anything reads the table, because it wipes and rebuilds it. LoadNewPropertices calls it
 * first and then parses the strings. PhotoData holds one image's thumbnail, DPI and recognition
 * results, and hands its selection index to a callback supplied by its creator.
 */
using BitMiracle.LibTiff.Classic;
using Microsoft.Win32;
using DaltaTix.VideoControl;
using System;
using System.ComponentModel;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using Timer = System.Timers.Timer;
using Form = System.Windows.Forms;

namespace DaltaTix
{
    public partial class ViewModel : ViewModelBase
    {
        #region New Inplementation
        /// <summary>
        /// Controls and properties are gathered into devicePropertices and sent in a single
        /// SetDevicePropertices call after both loops. HDR and undistort settings are touched only
        /// when videoInput reports support for them.
        /// </summary>
        public void LoadNewPropertices(string section, string path)
        {
            ReloadNewProperty(section, path);
            // An empty resolution keeps the current device format. Either way the size is read
            // back from the device, so ResolutionX and ResolutionY reflect what the device
            // accepted.
            var r = DicPropertices["Resolution"];
            if (!string.IsNullOrEmpty(r))
            {
                videoInput.SetDeviceFormatName(r);
            }
            var size = videoInput.GetDeviceFormat();
            ResolutionX = (int)size.Width;
            ResolutionY = (int)size.Height;

            // keyCtrl and the devicePropertices arrays are indexed in parallel. An empty string
            // marks a control as absent. An absent or unparsable value, such as "abc" or "40000"
            // (beyond Int16), becomes 0.
            for (int i = 0; i < keyCtrl.Length; i++)
            {
                var str = DicPropertices[keyCtrl[i]];
                devicePropertices.hasControl[i] = !string.IsNullOrEmpty(str);

                devicePropertices.control[i] = 0;
                if (devicePropertices.hasControl[i])
                {
                    try
                    {
                        devicePropertices.control[i] = Convert.ToInt16(str);
                    }
                    catch
                    {
                        devicePropertices.control[i] = 0;
                    }
                }

                // Only indices 4, 5 and 6 carry an auto flag. A non-zero value turns it on, an
                // empty value leaves it off, and a non-numeric value throws because these
                // conversions sit outside the try. Other indices keep their previous ctrlAuto.
                switch (i)
                {
                    case 4:
                        devicePropertices.ctrlAuto[i] = string.IsNullOrEmpty(DicPropertices["VC_ExposureAuto"]) ? false : Convert.ToInt16(DicPropertices["VC_ExposureAuto"]) != 0;
                        break;
                    case 5:
                        devicePropertices.ctrlAuto[i] = string.IsNullOrEmpty(DicPropertices["VC_ApertureAuto"]) ? false : Convert.ToInt16(DicPropertices["VC_ApertureAuto"]) != 0;
                        break;
                    case 6:
                        devicePropertices.ctrlAuto[i] = string.IsNullOrEmpty(DicPropertices["VC_FocusAuto"]) ? false : Convert.ToInt16(DicPropertices["VC_FocusAuto"]) != 0;
                        break;
                    default:
                        break;
                }
              
                
            }

            // A non-numeric property value is not caught and escapes the method before
            // SetDevicePropertices runs. Only index 7 has an auto flag, read from VP_WBAuto by the
            // same non-zero rule.
            for (int i = 0; i < keyPropertices.Length; i++)
            {
                var str = DicPropertices[keyPropertices[i]];
                devicePropertices.hasPropertices[i] = !string.IsNullOrEmpty(str);
                devicePropertices.propertices[i] = !devicePropertices.hasPropertices[i] ? 0 : Convert.ToInt16(str);
                if (i == 7)
                {
                    devicePropertices.propAuto[i] = string.IsNullOrEmpty(DicPropertices["VP_WBAuto"]) ? false : Convert.ToInt16(DicPropertices["VP_WBAuto"]) != 0;
                }
            }

            videoInput.SetDevicePropertices(devicePropertices);
            var csExp = DicPropertices["NI_CustomExposure"];
            // These keys are always seeded by ReloadNewProperty (200 and 220, or 240 for the high
            // value under version 6). They therefore parse unless a settings file supplies a
            // non-numeric value.
            NiExpLow = Convert.ToInt16(DicPropertices["NI_ExpLow"]);
            NiExpHigh = Convert.ToInt16(DicPropertices["NI_ExpHigh"]);

            // ExpAutoFlag changes only for a non-empty value.
            if (!string.IsNullOrEmpty(csExp))
            {
                var es = Convert.ToInt16(csExp);
                ExpAutoFlag = es;
            }

            // The HDR keys are seeded only for the six sections in ReloadNewProperty. For any
            // other section they must come from the settings files, because Convert throws
            // FormatException on the empty string left by the reset. Only the exact string "1"
            // enables HDR.
            if (videoInput.IsHDRSupport)
            {
                IsHDRChecked = DicPropertices["HDR_Enabled"] == "1";
                HDR_CtrlIndex = Convert.ToInt16(DicPropertices["HDR_CtrlIndex"]);
                HDR_Delay = Convert.ToSingle(DicPropertices["HDR_Delay"]);

                HDR_Value1 = Convert.ToInt16(DicPropertices["HDR_Value1"]);
                HDR_Value2 = Convert.ToInt16(DicPropertices["HDR_Value2"]);
                HDR_Value3 = Convert.ToInt16(DicPropertices["HDR_Value3"]);
            }

            // CommitUndistort runs before SetDeviceUndistort(true), so undistortion is switched on
            // only after the lens parameters are committed.
            if (videoInput.IsUndistortSupport)
            {
                //load Lensparams undistort
                CommitUndistort();

                videoInput.SetDeviceUndistort(true);
            }
           

            // BackgroundRemoval is seeded to "0", so the white image loads only when the files
            // supply another value. An empty value also counts as another value.
            if (DicPropertices["BackgroundRemoval"] != "0")
            {
                LoadWhiteImage();
            }
            else
            {
                IsBackRemovalChecked = false;
            }

            // When a value is missing, FovX and FovY stay as they were; they are not reset to the
            // defaults read in ReloadNewProperty.
            if (!string.IsNullOrEmpty(DicPropertices["FOV_X"]))
            {
                FovX = Convert.ToSingle(DicPropertices["FOV_X"]);
            }

            if (!string.IsNullOrEmpty(DicPropertices["FOV_Y"]))
            {
                FovY = Convert.ToSingle(DicPropertices["FOV_Y"]);
            }

            // Only the exact string "1" mirrors. Empty or any other value turns mirroring off.
            IsFlipX = DicPropertices["Mirror_Hor"] == "1";
            IsFlipY = DicPropertices["Mirror_Ver"] == "1";
        }

        /// <summary>
        /// The default exposure flag and the default field-of-view values are captured after the
        /// defaultProp file loads but before the file at path. They therefore reflect only the
        /// built-in and default-file values.
        /// </summary>
        public void ReloadNewProperty(string section, string path)
        {
            // The keys are copied to an array first because assigning through the indexer while
            // enumerating Keys makes the enumerator throw. Every key survives with an empty value,
            // so lookups no longer see a previous device's settings.
            foreach (var item in DicPropertices.Keys.ToArray())
            {
                DicPropertices[item] = string.Empty;
            }

            // The value is 3 with DAEC support and 1 otherwise. It stays the fallback if
            // NI_CustomExposure later fails to parse.
            expAutoFlagDefault = videoInput.IsDAECSupport ? (int)ExpFlag.All : (int)ExpFlag.IsExpChecked;
            DicPropertices["NI_CustomExposure"] = expAutoFlagDefault.ToString();
            DicPropertices["HDR_Enabled"] = "0";
            DicPropertices["NI_ExpLow"] = "200";
            DicPropertices["NI_ExpHigh"] = "220";
            DicPropertices["BackgroundRemoval"] = "0";

            // Sections are matched exactly and case-sensitively. Four sections share HDR control
            // index 10 with values -50, 0 and 50, and two share index 4 with -1, -2 and -3; all
            // use a delay of 1.0. Other sections get no HDR defaults.
            switch (section)
            {
                case "ac83460":
                    DicPropertices["HDR_CtrlIndex"] = "10";
                    DicPropertices["HDR_Value1"] = "-50";
                    DicPropertices["HDR_Value2"] = "0";
                    DicPropertices["HDR_Value3"] = "50";
                    DicPropertices["HDR_Delay"] = "1.0";
                    break;
                case "1a3c0820":
                    DicPropertices["HDR_CtrlIndex"] = "10";
                    DicPropertices["HDR_Value1"] = "-50";
                    DicPropertices["HDR_Value2"] = "0";
                    DicPropertices["HDR_Value3"] = "50";
                    DicPropertices["HDR_Delay"] = "1.0";
                    break;
                case "1a3c4420":
                    DicPropertices["HDR_CtrlIndex"] = "10";
                    DicPropertices["HDR_Value1"] = "-50";
                    DicPropertices["HDR_Value2"] = "0";
                    DicPropertices["HDR_Value3"] = "50";
                    DicPropertices["HDR_Delay"] = "1.0";
                    break;
                case "1a3c4820":
                    DicPropertices["HDR_CtrlIndex"] = "10";
                    DicPropertices["HDR_Value1"] = "-50";
                    DicPropertices["HDR_Value2"] = "0";
                    DicPropertices["HDR_Value3"] = "50";
                    DicPropertices["HDR_Delay"] = "1.0";
                    break;
                case "1a3c010d":
                    DicPropertices["HDR_CtrlIndex"] = "4";
                    DicPropertices["HDR_Value1"] = "-1";
                    DicPropertices["HDR_Value2"] = "-2";
                    DicPropertices["HDR_Value3"] = "-3";
                    DicPropertices["HDR_Delay"] = "1.0";
                    break;
                case "1a3c440d":
                    DicPropertices["HDR_CtrlIndex"] = "4";
                    DicPropertices["HDR_Value1"] = "-1";
                    DicPropertices["HDR_Value2"] = "-2";
                    DicPropertices["HDR_Value3"] = "-3";
                    DicPropertices["HDR_Delay"] = "1.0";
                    break;
                default:
                    break;
            }

            // These overrides are written after the section presets and before the files load.
            // Version 6 raises NI_ExpHigh to 240, and version 7 forces NI_CustomExposure to 1,
            // which the re-read below copies into expAutoFlagDefault.
            switch (version)
            {
                case 6: 
                    DicPropertices["NI_ExpLow"] = "200";
                    DicPropertices["NI_ExpHigh"] = "240";
                    break;
                case 7:
                    DicPropertices["NI_CustomExposure"] = "1";
                    break;
                default:
                    break;
            }

            IniTool.LoadINI(section, DicPropertices, defaultProp);

            // A non-numeric value is ignored, so the DAEC-based default stays.
            try
            {
                if (!string.IsNullOrEmpty(DicPropertices["NI_CustomExposure"]))
                {
                    expAutoFlagDefault = Convert.ToInt16(DicPropertices["NI_CustomExposure"]);
                }
            }
            catch (Exception)
            {

            }

            // One try covers all six reads, so the first unparsable value is shown in a message
            // box and every read after it is skipped. For example, a bad FOV2_X leaves
            // Default2FovY, FOVA3 and FOVA4 unchanged. Size.Parse expects a width,height pair such
            // as "10,20".
            try
            {
                if (!string.IsNullOrEmpty(DicPropertices["FOV_X"]))
                {
                    DefaultFovX = Convert.ToSingle(DicPropertices["FOV_X"]);
                }

                if (!string.IsNullOrEmpty(DicPropertices["FOV_Y"]))
                {
                    DefaultFovY = Convert.ToSingle(DicPropertices["FOV_Y"]);
                }

                if (!string.IsNullOrEmpty(DicPropertices["FOV2_X"]))
                {
                    Default2FovX = Convert.ToSingle(DicPropertices["FOV2_X"]);
                }

                if (!string.IsNullOrEmpty(DicPropertices["FOV2_Y"]))
                {
                    Default2FovY = Convert.ToSingle(DicPropertices["FOV2_Y"]);
                }

                if (!string.IsNullOrEmpty(DicPropertices["FOVA3_Size"]))
                {
                    FOVA3 = Size.Parse(DicPropertices["FOVA3_Size"]);
                }

                if (!string.IsNullOrEmpty(DicPropertices["FOVA4_Size"]))
                {
                    FOVA4 = Size.Parse(DicPropertices["FOVA4_Size"]);
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }

            // This file loads after the defaults are captured, so nothing in it reaches
            // expAutoFlagDefault or the default field-of-view values.
            IniTool.LoadINI(section, DicPropertices, path);
        }

        #region Delete parameter
        /// <summary>
        /// Removes the folder pathMain\dataName\fileName recursively. It returns true only when the
        /// folder existed and was deleted; a missing folder or any exception returns false.
        /// </summary>
        public bool DeleteNewParameter(string fileName)
        {
            try
            {              
                var p = Path.Combine(pathMain, dataName);
                p = Path.Combine(p, fileName);
                if (Directory.Exists(p))
                {
                    Directory.Delete(p, true);
                }
                else
                {
                    return false;
                }

                return true;
            }
            catch
            {
                return false;
            }
        }
        #endregion

        #endregion
        

        #region Model Properties
        public int IsLedIndex
        {
            get
            {
                return isLedIndex;
            }
            set
            {
                isLedIndex = value;
                OnPropertyChanged("IsLedIndex");
            }
        }
        public int IsLedIndex2
        {
            get
            {
                return isLedIndex2;
            }
            set
            {
                isLedIndex2 = value;
                OnPropertyChanged("IsLedIndex2");
            }
        }

        /// <summary>
        /// Setting the rule also notifies the three boolean views and SaveFile, so every binding
        /// derived from the rule refreshes together.
        /// </summary>
        public int IsSaveFileRule
        {
            get
            {
                return isSaveFileRule;
            }
            set
            {
                isSaveFileRule = value;
                OnPropertyChanged("IsSaveFileRule");
                OnPropertyChanged("IsSaveFileRule0");
                OnPropertyChanged("IsSaveFileRule1");
                OnPropertyChanged("IsSaveFileRule2");
                OnPropertyChanged("SaveFile");
            }
        }

        /// <summary>
        /// Checking this selects rule 0, while unchecking leaves the rule alone. SaveFile is
        /// reassigned either way, and its setter recomputes the value from the rule, discarding the
        /// false passed here.
        /// </summary>
        public bool IsSaveFileRule0
        {
            get
            {
                return isSaveFileRule == 0;
            }
            set
            {
                if (value)
                {
                    IsSaveFileRule = 0;
                }
                SaveFile = false;
                OnPropertyChanged("SaveFile");
            }
        }

        public bool IsSaveFileRule1
        {
            get
            {
                return isSaveFileRule == 1;
            }
            set
            {
                if (value)
                {
                    IsSaveFileRule = 1;
                }
                SaveFile = false;
                OnPropertyChanged("SaveFile");
            }
        }

        /// <summary>
        /// Same pattern as the other two views. The true passed to SaveFile is likewise discarded
        /// and recomputed from the rule.
        /// </summary>
        public bool IsSaveFileRule2
        {
            get
            {
                return isSaveFileRule == 2;
            }
            set
            {
                if (value)
                {
                    IsSaveFileRule = 2;
                }
                SaveFile = true;
                OnPropertyChanged("SaveFile");
            }
        }

        public bool SaveFile
        {
            get
            {
                return saveFile;
            }
            // The assigned value is ignored. SaveFile becomes false for rules 0 and 1 and true for
            // any other rule, so setting it to true under rule 1 still stores false.
            set
            {
                saveFile = value;
                if (isSaveFileRule == 0 || isSaveFileRule == 1)
                {
                    saveFile = false;
                }
                else
                {
                    saveFile = true;
                }

                OnPropertyChanged("SaveFile");
            }
        }
        
        public bool IsOpenCloseSN
        {
            get
            {
                return isOpenCloseSN;
            }
            set
            {
                isOpenCloseSN = value;
                OnPropertyChanged("IsOpenCloseSN");
            }
        }
        #endregion

		
		#region Method - Model
        public void SaveZip()
        {
            string[] file = SelectedPhotoFiles;
            // With no selection there is no zip and no message.
            if (file == null || file.Length <= 0)
            {
                return;
            }

            var target = GetNextFilename(".zip");
            string fileImages = "";
            // ImageToZip takes one '|'-separated string, so ["a.jpg", "b.jpg"] becomes
            // "a.jpg|b.jpg".
            for (int i = 0; i < file.Count(); i++)
            {
                if (i == 0)
                {
                    fileImages += file[i];
                }
                else
                {
                    fileImages += "|" + file[i];
                }
            }

            videoInput.ImageToZip(fileImages, target, "");
            // Success is judged only by the target file existing afterwards. The message text
            // follows Lang 0, 1 or 2, and any other Lang shows nothing.
            if (File.Exists(target))
            {
                if (Lang == 0)
                {
                    winTip.ShowMessage(string.Format("{0}\n{1}", saveZip0, target));
                }
                else if (Lang == 1)
                {
                    winTip.ShowMessage(string.Format("{0}\n{1}", saveZip1, target));
                }
                else if (Lang == 2)
                {
                    winTip.ShowMessage(string.Format("{0}\n{1}", saveZip2, target));
                }
            }
        }

        /// <summary>
        /// Each chosen file becomes a PhotoData with SelectPhotoData as its selection callback and
        /// is added through AddPhotoData. On tab 1 every file in turn is selected and viewed, so
        /// the last one is left showing.
        /// </summary>
        public void OpenPhotoFile()
        {
            var dlg = new Form.OpenFileDialog();
            dlg.Filter = "Image file|*.jpg;*.jpeg;*.bmp;*.png;*.tif;*.tiff";
            dlg.Multiselect = true;
            dlg.InitialDirectory = SaveFolder;
            if (dlg.ShowDialog() == Form.DialogResult.OK)
            {
                foreach (var name in dlg.FileNames)
                {
                    var data = new PhotoData(name, string.Empty, SelectPhotoData);
                    AddPhotoData(data);
                    if (SelectedTab == 1)
                    {
                        SelectedPhotoItem = data;
                        ViewPhotoData();
                    }
                }
            }
        }
        #endregion

        #region Class
        /// <summary>
        /// Holds a field and value pair; arrays of it carry the ID results in PhotoData.IdResult.
        /// </summary>
        public class DataID
        {
            public string Field { get; set; }
            public string Value { get; set; }

            public DataID(string field, string value)
            {
                Field = field;
                Value = value;
            }
        }

        public class FilePrefixInfo
        {
            public override string ToString()
            {
                // For example, Index 2 with Name "Front" gives "2:Front".
                return string.Format("{0}:{1}", Index, Name);
            }

            public int Index { get; set; }
            public string Name { get; set; }
        }

        public class SelectPath
        {
            public string Name;
            public int Index;
            public bool IsSelected;

            public SelectPath(string path, int index, bool isSelected)
            {
                Name = path;
                Index = index;
                IsSelected = isSelected;
            }
        }

        public class BarcodeModel : ViewModelBase
        {
            public override string ToString()
            {
                // Throws NullReferenceException while BarcodeInfo is unset.
                return BarcodeInfo.Barcode;
            }
            private bool _IsSelected;
            private BarcodeInfo _BarcodeInfo;

            public bool IsSelected
            {
                get
                {
                    return _IsSelected;
                }
                set
                {
                    _IsSelected = value;
                    OnPropertyChanged("IsSelected");
                }
            }
            public BarcodeInfo BarcodeInfo
            {
                get
                {
                    return _BarcodeInfo;
                }
                set
                {
                    _BarcodeInfo = value;
                    OnPropertyChanged("BarcodeInfo");
                }
            }
        }

        public struct AutoGrabInfo
        {
            public string fileHeader;
            public string folder;
            public string ext;
            public bool isStart;
            public int extIndex;
            public string actualExt;

            public bool expState;

            public AutoGrabInfo(string folder, string header, string ext, int extIndex, bool expState, string targetExt = "")
            {
                fileHeader = header;
                this.folder = folder;
                this.ext = ext;
                this.extIndex = extIndex;
                // An empty or null targetExt falls back to ext. With ext ".jpg" alone, actualExt
                // is ".jpg"; with targetExt ".tif", it is ".tif". isStart always begins false.
                this.actualExt = string.IsNullOrEmpty(targetExt) ? ext : targetExt;

                this.expState = expState;

                isStart = false;
            }
        }

        public class BitRateOption
        {
            public int BitRate;
            public string DisplayInfo;

            public BitRateOption(string name,int rate)
            {
                DisplayInfo = name;
                BitRate = rate;
            }

            public override string ToString()
            {
                return DisplayInfo;
            }
        }

        public class WsOptionInfo
        {
            public string Name { get; set; }
            public string Id { get; set; }

            public WsOptionInfo(string name, string id)
            {
                Name = name;
                Id = id;
            }

            public override string ToString()
            {
                return Name;
            }
        }

        class FrameInfo
        {
            public byte[] Buffer { get; set; }
            public int Width { get; set; }
            public int Height { get; set; }
        }

        /// <summary>
        /// Combinable bits; All is both bits together, which is 3.
        /// </summary>
        [Flags]
        private enum ExpFlag
        {
            None = 0,
            IsExpChecked = 1,
            IsUsingDaec = 2,
            All = IsExpChecked | IsUsingDaec,
        }

        /// <summary>
        /// Combinable bits. All is 4095, and Default is 3747 (Rotate, Color, ID, Mask, WS, FormSp
        /// and Flip), which leaves out Enhance, AutoGrab, Merge, ImgProcess and Record.
        /// </summary>
        [Flags]
        private enum UiExpand
        {
            None = 0,
            Rotate = 1,
            Color = 2,
            Enhance = 4,
            AutoGrab = 8,
            Merge = 16,
            ID = 32,
            ImgProcess = 64,
            Mask = 128,
            Record = 256,
            WS = 512,
            FormSp = 1024,
            Flip = 2048,
            All = Rotate | Color | Enhance | AutoGrab | Merge | ID | ImgProcess | Mask | Record | WS | FormSp | Flip,
            Default = Rotate | Color | ID | Mask | WS | FormSp | Flip,
        }
        #endregion

        #region End

        /// <summary>
        /// thumbnail defaults to an empty string and result to false when they are omitted.
        /// </summary>
        private struct TakePictureTicket
        {
            public string filename;
            public string thumbnail;
            public string ext;
            public bool result;

            public TakePictureTicket(string filename, string ext, string thumbnail = "", bool result = false)
            {
                this.ext = ext;
                this.filename = filename;
                this.thumbnail = thumbnail;
                this.result = result;
            }
        }

        #endregion

    }

    #region PhotoData Class
    public class PhotoData : ViewModelBase
    {
        /// <summary>
        /// The callback receives the item and the requested state and returns the new selection
        /// index. An index of 0 or below reads as not selected.
        /// </summary>
        public delegate int SELECT_PHOTO_DATA(PhotoData data, bool selected);

        private bool hasBar;
        private bool hasQr;

        private bool hasId;

        private bool hasMicr;

        private string[] barResult;

        private string[] qrResult;

        private string ocrResult;

        private string micrResult;
        private ViewModel.DataID[] idResult;
        private string filename;

        public bool HasBarcode
        {
            get
            {
                return hasBar;
            }
        }

        public bool HasQRcode
        {
            get
            {
                return hasQr;
            }
        }

        public bool HasId
        {
            get
            {
                return hasId;
            }
        }

        public bool HasOcr
        {
            get
            {

                return !string.IsNullOrEmpty(ocrResult);
            }
        }

        public bool HasMicr
        {
            get
            {
                return hasMicr;
            }
        }

        /// <summary>
        /// True when any of the five result kinds is present, each judged by its own presence rule.
        /// </summary>
        public bool HasResult
        {
            get
            {
                return HasOcr || HasBarcode || HasQRcode || HasId || HasMicr;
            }
        }

        public string[] BarResult
        {
            get
            {
                if (!hasBar)
                {
                    return null;
                }
                return barResult;
            }
            set
            {
                // A null or empty array clears hasBar but keeps the old array, which the getter
                // then hides by returning null. QrResult follows the same rule.
                hasBar = value != null && value.Length > 0;
                if (hasBar)
                {
                    barResult = value;
                }
            }
        }

        public string[] QrResult
        {
            get
            {
                if (!hasQr)
                {
                    return null;
                }

                return qrResult;
            }
            set
            {
                hasQr = value != null && value.Length > 0;
                if (hasQr)
                {
                    qrResult = value;
                }
            }
        }

        /// <summary>
        /// Presence comes from the string itself. When there is no result the getter returns an
        /// empty string, never null; MicrResult behaves the same way.
        /// </summary>
        public string OcrResult
        {
            get
            {
                if (!HasOcr)
                {
                    return string.Empty;
                }

                return ocrResult;
            }
            set
            {
                ocrResult = value;
            }
        }

        private Rect ocrRect;

        public Rect OcrRect
        {
            get
            {
                return ocrRect;
            }
            set
            {
                ocrRect = value;
                OnPropertyChanged("OcrRect");
            }
        }

        public string MicrResult
        {
            get
            {
                if (!hasMicr)
                {
                    return string.Empty;
                }
                return micrResult;
            }
            set
            {
                micrResult = value;
                hasMicr = !string.IsNullOrEmpty(micrResult);
            }
        }

        public ViewModel.DataID[] IdResult
        {
            get
            {
                return idResult;
            }
            set
            {
                idResult = value;
                // Any non-null array counts, so even an empty array makes HasId true, unlike the
                // barcode and QR results.
                hasId = idResult != null;
            }
        }



        /// <summary>
        /// Only Rename uses this setter. It also notifies DisplayName, which is derived from the
        /// file name.
        /// </summary>
        public string Filename
        {
            get
            {
                return filename;
            }
            private set
            {
                filename = value;
                OnPropertyChanged("Filename");

                //display show
                OnPropertyChanged("DisplayName");
            }
        }

        //display show
        private int decodeW = 90;
        /// <summary>
        /// decodeW (90) fixes the width that thumbnails are decoded to. decodeH is only passed to
        /// the TIFF path in CreateImageJpgTiff.
        /// </summary>
        private int decodeH = 130;

        private int lengthText = 9;

        public string DisplayName
        {
            get
            {
                string fileName = Path.GetFileName(filename);
                var name = Path.GetFileNameWithoutExtension(filename);
                // Names longer than lengthText characters are cut, given a "..." suffix and lose
                // their extension. So "photograph_front.jpg" shows as "photograp...", while
                // "scan1.png" stays whole.
                if (name.Length > lengthText)
                {
                    fileName = name.Substring(0, lengthText);
                    fileName += "...";
                }
                return fileName;
            }
        }

        public bool IsSelected
        {
            get
            {
                return selectedIndex > 0;
            }
            set
            {
                // The callback decides the index; setting the state an item already has keeps its
                // index. A return of 3 gives SelectedIndex 3 and IsSelected true.
                // _SelectPhotoData must be set before this, or the setter throws.
                SelectedIndex = _SelectPhotoData(this, value);
                OnPropertyChanged("IsSelected");
            }
        }

        private int selectedIndex;
        public int SelectedIndex
        {
            get
            {
                return selectedIndex;
            }
            set
            {
                selectedIndex = value;
                OnPropertyChanged("SelectedIndex");
            }
        }


        private BitmapSource imgSource;
        public BitmapSource ImgSource
        {
            get
            {
                return imgSource;
            }
            set
            {
                imgSource = value;
                OnPropertyChanged("ImgSource");

            }
        }

        private double dpiX;
        private double dpiY;

        public double DpiX
        {
            get
            {
                return dpiX;
            }
            set
            {
                dpiX = value;
                OnPropertyChanged("DpiX");
            }
        }
        public double DpiY
        {
            get
            {
                return dpiY;
            }
            set
            {
                dpiY = value;
                OnPropertyChanged("DpiY");
            }
        }
        public SELECT_PHOTO_DATA _SelectPhotoData;


        /// <summary>
        /// Errors from loading the image or deleting the file are swallowed, which leaves ImgSource
        /// null. A given thumbnail path does not replace the source: the image is still built from
        /// filename, and the thumbnail file is deleted afterwards.
        /// </summary>
        public PhotoData(string filename, string thumbnail, SELECT_PHOTO_DATA selectPhotoData)
        {
            try
            {
                this.filename = filename;
                if (string.IsNullOrEmpty(thumbnail))
                {
                    CreateImage(filename);
                }
                else
                {
                    CreateImage(filename);
                    File.Delete(thumbnail);
                }
            }
            catch
            {
            }

            // The callback is assigned after the try, so it is set even when loading failed.
            _SelectPhotoData = selectPhotoData;
        }

        /// <summary>
        /// target is a bare name; the folder and extension are kept, so dir\a.jpg renamed to "b"
        /// becomes dir\b.jpg. An existing destination makes this a silent no-op, and VerifyRename
        /// runs the same check beforehand.
        /// </summary>
        public void Rename(string target)
        {
            var parent = Path.GetDirectoryName(filename);
            var ext = Path.GetExtension(filename);

            var fn = Path.Combine(parent, target + ext);
            if (File.Exists(fn))
            {
                return;
            }
            File.Move(filename, fn);
            Filename = fn;
        }

        public bool VerifyRename(string target)
        {
            var parent = Path.GetDirectoryName(filename);
            var ext = Path.GetExtension(filename);

            var fn = Path.Combine(parent, target + ext);

            return !File.Exists(fn);
        }

        public void CreateImage(string filename)
        {
            // A missing file leaves the previous image and DPI in place.
            if (!File.Exists(filename))
            {
                return;
            }

            var bitmap = new BitmapImage();
            bitmap.BeginInit();
            bitmap.UriSource = new Uri(filename);
            // Only the width is fixed, so the height scales with the aspect ratio.
            bitmap.DecodePixelWidth = decodeW;
            // OnLoad reads the whole file during EndInit and then releases it, so the file can
            // later be renamed or deleted. IgnoreImageCache makes a new load of the same path
            // re-read the file instead of reusing a cached copy.
            bitmap.CacheOption = BitmapCacheOption.OnLoad;
            bitmap.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
            bitmap.EndInit();
            // A frozen bitmap is read-only and can be used from any thread.
            bitmap.Freeze();

            DpiX = bitmap.DpiX;
            DpiY = bitmap.DpiY;

            ImgSource = bitmap;
        }

        private BitmapSource CreateImageJpgTiff(string filename)
        {
            return LibTiff.CreateSourceTiff(filename, decodeW, decodeH);
        }

    }
    #endregion
}
