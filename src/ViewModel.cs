/*
 * Holds the capture application's state for data binding: many private backing fields, the
 * localized message strings, the lazily built commands and the dialog helpers. The constructor
 * first works out the per-user and install-relative paths. It then loads configuration through
 * InitializeConfig("Main") and InitializeProperty, and after that builds the device-property
 * holder, the photo list, the print and viewer models and a one-second record timer. The open-file
 * helpers return null on cancel and the save-file helpers return string.Empty. Every window opened
 * here is owned by ParentWin, which is resolved through the GetParentWin delegate on each read, so
 * that delegate has to be set before any dialog or ParentHandle is used.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using DaltaTix.VideoControl;

#pragma warning disable 67

namespace DaltaTix
{
    public partial class ViewModel : ViewModelBase
    {
        #region Fields

        /// <summary>
        /// Backs IsSimCard. Its setter changes the device source rectangle before it stores this
        /// flag.
        /// </summary>
        private bool isSimCard;
        private bool isLEDControl;
        private bool isLEDControl2;
        /// <summary>
        /// Set to true right after the watermark window is shown and reset to false by that
        /// window's Closed handler. CM_ShowWatermark's can-execute reads it.
        /// </summary>
        private bool isWatermarkOpened;
        /// <summary>
        /// Same open/closed tracking as isWatermarkOpened, but driven by ShowDevelop's window.
        /// </summary>
        private bool isDevelopOpened;
        private bool isEnhanceOpened;
        private bool isFTPSet;
        private bool isWhiteBalanceOpened;
        private bool isSaveParameter;
        private bool isLoadParameter;

        /// <summary>
        /// Cache fields for command properties. The command properties shown below build their
        /// RelayCommand on first read, store it in such a field and return the same instance after
        /// that.
        /// </summary>
        private RelayCommand _ExportAsPDFsp;
        private RelayCommand _ExportAsTiff;
        private RelayCommand _PrintFiles;
        private RelayCommand _RunExtentExe;
        private RelayCommand _ShowHelp;
        private RelayCommand _ShowDevelop;
        private RelayCommand _ExportResult;
        private RelayCommand _ExportIdResut;
        private RelayCommand _HistroyDelete;
        private RelayCommand _SelectAllPhoto;
        private RelayCommand _CancelSelectedPhoto;
        private RelayCommand _OpenPhotoFile;
        private RelayCommand _DoOcrPhoto;
        private RelayCommand _DoCloudEye;
        private RelayCommand _DoZXFace;
        private RelayCommand _VerifyMODI;
        private RelayCommand _ShowDeviceEnhance;
        private RelayCommand _Snapshot;
        private RelayCommand _SelectSaveFolder;
        private RelayCommand _OpenSaveFolder;
        private RelayCommand _ChangeAutoGrab;
        private RelayCommand _ChangeExpandHistory;
        private RelayCommand _ChangeTab;
        private RelayCommand _SetRotation;
        private RelayCommand _SetImageRotation;
        private RelayCommand _ChangeMerge;
        private RelayCommand _InvokeWebService;
        private RelayCommand _SelectWatermarkImage;
        private RelayCommand _ClearWatermarkImage;
        private RelayCommand _Rename;
        private RelayCommand _ClearBarcodeList;
        private RelayCommand _SelectFilePrefixDoc;
        private RelayCommand _UploadFTP;
        private RelayCommand _UploadMail;
        private RelayCommand _UploadSkype;
        private RelayCommand _SetImageMerge;
        private RelayCommand _SaveParameter;
        private RelayCommand _LoadParameter;
        private RelayCommand _WhiteBalance;
        private RelayCommand _FovCorrection;
        private RelayCommand _ExportZip;
        private RelayCommand _SetBarCodeImage;
        private RelayCommand _SetMergerImage;

        /// <summary>
        /// Language index read by IsParameter (true only for 0) and IsLangSelect (false only for
        /// 2). The localized message strings come in sets suffixed 0, 1 and 2.
        /// </summary>
        public int lang;
        private int selectedTab;
        private int selectedAdvancedPage;
        private bool isOpening;
        private int selectedFormatIndex;
        private bool isAutoRotate;
        private int selectedLangIndex;
        public int VisionLevel;
        private string _strCode32;
        private int _int32;
        private System.Random random;
        private string saveFolder;
        private string fileHeader;
        private string filePrefixDoc;
        private int fileIndex;
        private List<FilePrefixInfo> filePrefixList;
        private bool isPrefixDocOpended;
        private DirectoryInfo dirFolder;
        public Action<string, string> OnSaveDocument;
        public Action OnLoadParameter;
        private int selectedPhotoCount;
        private bool isPhotoMultiSelection;
        private SelectionMode photoMultiSelection;
        public int photoNext;
        public Dictionary<string, string> ConfigParameter;
        public Dictionary<string, string> DicPropertices;
        private string pathMain;
        public string ConfigPath;
        public string PropPath;
        private string DefaultFolder;
        private string startupPath;
        private System.Reflection.AssemblyName assemblyInfo;
        private int docExportModeMenu;
        private int _ocrLang;
        private bool isIdReaderChecked;
        private bool _isOcrChecked;
        private int selectedMaskType;
        private bool hasMODI;
        private bool isTiffWithLzw;
        public DeleteAllFileDialog deleteDialog;
        private bool isMicrChecked;
        private string[] previewBarcodes;
        private BarcodeR _barcodeTool;
        private BackgroundWorker _barcodeWorker;
        private VideoInput.FrameCallback _frameCallback;
        private int mergeMethod;
        private int isMerge;
        private bool isMergeChecked;
        private bool isHeandPhoto;
        private bool isDeskewTwoPass;
        private bool isDeskewChecked;
        private int deskewMethod;
        private int deskewPreserveX;
        private int deskewPreserveY;
        private bool isAutoGrabChecked;
        public AutoGrabInfo grabsInfo;
        private string wMarkContent;
        private string wMarkFont;
        private string wMarkImgPath;
        private bool isRecorded;
        /// <summary>
        /// Built in the constructor with a 1000 ms interval and wired to recordTimer_Elapsed, but
        /// not started there. A System.Timers.Timer raises Elapsed on a thread-pool thread, so the
        /// handler cannot touch WPF objects directly.
        /// </summary>
        private System.Timers.Timer recordTimer;
        private int selectedRecordFormatIndex;
        private int resolutionX;
        private int resolutionY;
        private List<string> resolutionList;
        private float fovX;
        private float fovY;
        private int visionSize;
        private float fovMaxX;
        private float fovMaxY;
        private int testControl;
        private bool isFovMea;
        private int wRGBFilterOpacity;
        private bool isRGBFilterChecked;
        private bool isScanBookChecked;
        private int scanBookMethod;
        private bool isHoughDeskewChecked;
        private int houghDeskewMethod;
        private int colorMode;
        private bool isColorPreview;
        private int rotate;
        private bool isFlipX;
        private bool isFlipY;
        private float biRateTemp;
        private int biXTemp;
        private int biYTemp;
        private int biLowTemp;
        private int biHighTemp;
        private DaltaTix.VideoControl.EnhanceParameter enhance;
        public DaltaTix.VideoControl.EnhanceParameter DefaultEnhance;
        public DaltaTix.VideoControl.EnhanceParameter enhanceTemp;
        public DaltaTix.VideoControl.DevicePropertices devicePropertices;
        private int expLevel;
        private ExpFlag expAutoFlag;
        private int expAutoFlagDefault;
        private DaltaTix.VideoControl.WhiteBalance balance;
        public DaltaTix.VideoControl.WhiteBalance balanceTemp;
        private bool autoWhiteBalance;
        private float nThresholdB;
        private bool isHDREnabled;
        private bool isHDRChecked;
        public int HDR_CtrlIndex;
        public int HDR_Value1;
        public int HDR_Value2;
        public int HDR_Value3;
        public float HDR_Delay;
        private int aR_Method;
        private double udLambda;
        private double udIncrease;
        private bool isCleanFinger;
        private bool isCorrectCurve;
        private bool isCleanShadow;
        private bool isFillBorder;
        private bool isFillHold;
        private bool isMugshotChecked;
        private bool isThread;
        private bool isCamOpened;
        private bool isDeviceFilterPass;
        private string[] deviceFilter;
        private bool isBackRemovalChecked;
        private bool isNewBackRemovalChecked;
        private int idxCallback;
        private List<string> filenames;
        public CustomDialog cDialog;
        private bool is2ndDeviceOpened;
        private DaltaTix.VideoControl.VideoInput videoInput2nd;
        private List<string> resolution2ndList;
        public string isFtpHost;
        public string isAccount;
        public string isFtpIp;
        private int zxNum;
        private ZXFace zxFace;
        private int isLedIndex2;
        private int isSaveFileRule;
        private bool saveFile;

        public string STRING_Start = "Start";
        public string STRING_Stop = "Stop";
        public string STRING_AEC0 = "Auto Exposure";
        public string STRING_AEC1 = "Auto Exposure (DAEC)";
        public string STRING_SaveComplete = "Completed";
        public string STRING_Record = "Record";
        public string STRING_SDRTip1 = "Please put the white paper, then click \"OK\" to establish calibration file.";
        public string STRING_SDRTip2 = "Can't find the calibration file.";
        public string STRING_PdfSuccess = "建立PDF成功";
        public string STRING_TiffSuccess = "建立多页Tiff成功";
        public string STRING_NoMODI = "未安装 Microsoft Office Document Imaging 12.0 zh-CN";
        public string STRING_IDError = "未建立模版";
        public string STRING_Smart = "请放入下一张进行拍摄。";
        public string STRING_Timer = "请放入下一张进行拍摄。";
        public string STRING_InvalidName = "Invalid file name.";
        public string STRING_FileExist = "The same file name already exists.";
        public string STRING_Processing = "Processing";
        public string STRING_Less0 = "Picture are too less";
        public string STRING_Less1 = "圖片太少無法合併";
        public string STRING_Less2 = "图片太少无法合并";
        public string STRING_Large0 = "Picture are too large";
        public string STRING_Large1 = "圖片大小超過限制";
        public string STRING_Large2 = "图片大小超过限制";
        public string STRING_SaveFile0 = "The folder does not exist";
        public string STRING_SaveFile1 = "該資料夾不存在";
        public string STRING_SaveFile2 = "该资料夹不存在";
        private bool isVisionEanbled = true;
        private bool isRotateEnabled = true;
        private bool isResolutionEnabled = true;
        private bool isHistoryExpended = true;
        /// <summary>
        /// -1 stands for "nothing selected", as do the other index fields below that start at -1.
        /// </summary>
        private int selectedFilePrefixIndex = -1;
        private string[] supportExt = new string[] { ".jp2" };
        private UiExpand uiExpandedFlag = UiExpand.Default;
        private int selectedPhoto = -1;
        private int history_buff = 50;
        private bool[] funEnable = new bool[] { false, false, false, false, false, true, false, false, true, true, true, true, true, true, true, false, false, false, false, true, true, false, false, false, false, false, false, false, false, true, true };
        public string FolderFXCam = "FXCam";
        public string AppName = "DaltaTix";
        private string appTitile = "DaltaTix";
        private string dataName = "ParameterData";
        /// <summary>
        /// Only a file name. The constructor joins it to the per-user folder to build ConfigPath,
        /// while defaultINI below is joined to the executable's folder instead.
        /// </summary>
        public string ConfigName = "Config.ini";
        private string defaultINI = "Config.ini";
        public string PropName = "Propertices.ini";
        private string defaultProp = "Propertices.ini";
        public string docHelpPath = "help\\manual.pdf";
        private string whiteImage = "_w.jpg";
        private int docExportModeCtrl = 3;
        /// <summary>
        /// Starts as a relative path. The constructor replaces it with an absolute path under
        /// startupPath.
        /// </summary>
        private string exeExtend = "ImageExtend\\ImageExtend.exe";
        private bool _isOcrEnabled = true;
        private string ocrSampleName = "sample.tif";
        private int selectedIdType = 1;
        /// <summary>
        /// Thirteen relative model paths. The constructor's loop rewrites each entry in place, so
        /// after construction the array holds absolute paths.
        /// </summary>
        private string[] fileOcrXml = new string[] { "ModiModel\\FORM01.xml", "ModiModel\\FORM02.xml", "ModiModel\\FORM03.xml", "ModiModel\\FORM04.xml", "ModiModel\\FORM05.xml", "ModiModel\\FORM06.xml", "ModiModel\\FORM07.xml", "ModiModel\\FORM08.xml", "ModiModel\\FORM09.xml", "ModiModel\\FORM10.xml", "ModiModel\\FORM11.xml", "ModiModel\\FORM12.xml", "ModiModel\\FORM13.xml" };
        private string[] raceTable = new string[] { "汉", "壮", "满", "回", "苗", "彝", "藏", "侗", "瑶" };
        private string ocrResultException = "Empty result";
        private int selectedFormSpIndex = -1;
        private string formSpecialName = "Form";
        private string msgDeleteFile0 = "Whether to delete the file";
        private string msgDeleteFile1 = "是否將檔案刪除";
        private string msgDeleteFile2 = "是否将档案删除";
        private string micrModel = "MicrModel";
        private int barcodeEncoding = 65001;
        private int barcodeScanMethod = -1;
        private int selectedBarcodeIndex = -1;
        private int barcodeQueueCapacity = 5;
        /// <summary>
        /// Barcode results are held in this queue; barcodeQueueCapacity above gives 5 as its
        /// capacity setting.
        /// </summary>
        private Queue<BarcodeInfo> barcodeQueue = new Queue<BarcodeInfo>();
        private bool isMergeEnabled = true;
        private int wMergeAlign = 3;
        private string subFormat = "";
        private string subFormatDisplayName = "";
        /// <summary>
        /// Rewritten by the constructor to an absolute path next to the executable.
        /// </summary>
        private string imgMagickPath = "convert.exe";
        private bool isAutoGrabVisibility = true;
        private int grabIntervalTimer = 5;
        private int grabIntervalSmart = 1;
        private int grabsInterval = 3;
        private int grabsMethod = -1;
        private bool aG_IsBlackBoard = true;
        private int aG_StableLow = 10;
        private int aG_StableHigh = 20;
        private int aG_CellNum = 16;
        private int aG_CellSel = 5;
        private int aG_CellLowB = 50;
        private int aG_CellLowG = 120;
        private Rect wMarkRect = new Rect(0d, 0d, 100d, 100d);
        private int wMarkSize = 50;
        private int wMarkOpacity = 100;
        private System.Windows.Media.Color wMarkColor = Colors.Red;
        private int wMarkAlign = 1;
        private Rect wMarkImgRect = new Rect(0d, 0d, 0d, 0d);
        private int wMarkImgOpacity = 100;
        private string[] codecList = new string[] { "Xvid MPEG-4 Codec", "MONOGRAM x264 Encoder" };
        /// <summary>
        /// Index 1 selects the second entry of codecList.
        /// </summary>
        private int selectedCodecIndex = 1;
        /// <summary>
        /// DateTime.MinValue is the starting value, before any recording time is stored.
        /// </summary>
        private DateTime recordStartTime = DateTime.MinValue;
        /// <summary>
        /// Default index 4 picks the last of the five bitRateOptions, the 1600000 bits-per-second
        /// entry.
        /// </summary>
        private int selectedBitRateIndex = 4;
        private string[] recordFormatList = new string[] { ".avi", ".wmv", ".mkv", ".mp4" };
        /// <summary>
        /// Each option pairs a display label with a bit rate in bits per second; for example "640
        /// kbps" carries 640000. Indexes into this array come from selectedBitRateIndex.
        /// </summary>
        public BitRateOption[] bitRateOptions = new BitRateOption[]
        {
            new BitRateOption("72 kbps (< 148 MB/Hour)", 72000),
            new BitRateOption("240 kbps (< 166 MB/Hour)", 240000),
            new BitRateOption("400 kbps (< 238 MB/Hour)", 400000),
            new BitRateOption("640 kbps (< 346 MB/Hour)", 640000),
            new BitRateOption("1600 kbps (< 778 MB/Hour)", 1600000)
        };
        private double deviceZoomValue = 1d;
        private int selectedResolutionIndex = -1;
        /// <summary>
        /// Starts as Size.Empty, whose IsEmpty is true, so it can be told apart from a measured
        /// DPI. defaultDpi holds the WPF baseline of 96.
        /// </summary>
        private System.Windows.Size currentDpi = System.Windows.Size.Empty;
        private System.Windows.Size defaultDpi = new System.Windows.Size(96d, 96d);
        private System.Windows.Size customDpi = new System.Windows.Size(92d, 92d);
        /// <summary>
        /// The default field of view is 30.4 by 22.8, a 4:3 ratio (30.4 / 22.8 ≈ 1.333). The
        /// second-device defaults below use the same pair.
        /// </summary>
        public float DefaultFovX = 30.4f;
        public float DefaultFovY = 22.8f;
        public float Default2FovX = 30.4f;
        public float Default2FovY = 22.8f;
        /// <summary>
        /// A4 and A3 sheet sizes in centimetres, long side first: 29.7 × 21 and 42 × 29.7.
        /// </summary>
        public System.Windows.Size FOVA4 = new System.Windows.Size(29.7, 21d);
        public System.Windows.Size FOVA3 = new System.Windows.Size(42d, 29.7);
        private string msgFov0 = "Please put the calibration plate into the mask";
        private string msgFov1 = "請將校正板放入遮罩中";
        private string msgFov2 = "请将校正板放入遮罩中";
        private string dsImage = "ruler.png";
        private bool isFovMeaOpen = true;
        private System.Windows.Media.Color wRGBFilterColor = Colors.Red;
        private bool isScanBookOpen = true;
        private string lineImage = "line.png";
        private bool isHoughOrBookOpen = true;
        private bool isHoughOpen = true;
        private bool isScanOpen = true;
        private float defaultBinaryRate = 0.9f;
        private int defaultBinaryX = 25;
        private int defaultBinaryY = 25;
        private int defaultBinaryLow = 50;
        private int defaultBinaryHigh = 200;
        /// <summary>
        /// The working binary settings start equal to the default* values above, so those defaults
        /// can restore them.
        /// </summary>
        private float binaryRate = 0.9f;
        private int binaryLow = 50;
        private int binaryHigh = 200;
        private int binaryX = 25;
        private int binaryY = 25;
        private string msgOver0 = "Selected images are too many";
        private string msgOver1 = "選擇圖片太多";
        private string msgOver2 = "选择图片太多";
        private string msgLess0 = "Selected images are too less";
        private string msgLess1 = "選擇圖片太少";
        private string msgLess2 = "选择图片太少";
        /// <summary>
        /// Seven control keys. The constructor sizes DevicePropertices from this length and from
        /// keyPropertices' ten, so adding or removing a key changes that holder's dimensions.
        /// </summary>
        private string[] keyCtrl = new string[] { "VC_View", "VC_Slope", "VC_Scroll", "VC_Zoom", "VC_Exposure", "VC_Aperture", "VC_Focus" };
        private string[] keyPropertices = new string[] { "VP_Brightness", "VP_Contrast", "VP_Hue", "VP_Saturate", "VP_Sharpness", "VP_Gamma", "VP_ColorCorrection", "VP_WB", "VP_BLC", "VP_Gain" };
        private int niExpLow = 160;
        private int niExpHigh = 200;
        private bool isDAECEnabled = true;
        private bool isAECEnabled = true;
        private float nThreshold = 0.9f;
        public string PathARModel = "ARModel";
        private int aR_M3Amount = 21;
        private int aR_M2Amount = 8;
        private int aR_M2Resize = 5;
        private float aR_FirstArea = 145f;
        private float aR_SecondArea = 312f;
        private int cFingerRed = 160;
        private int cFingerBlue = 110;
        private int cFingerRange = 100;
        private double cFingerDistance = 0.5;
        private int mugshotValue = 25;
        private string webServiceUri = "http://203.0.113.53:86/QueryPersonInfo?wsdl";
        private string webServiceMethod = "sfz";
        private string webApiPath = "webapi.xml";
        private int wsSelectedIndex = -1;
        private int jpgLevel = 70;
        private int selectedDeviceIndex = -1;
        private bool canSnapshot = true;
        private int selected2ndResolutionIndex = -1;
        private string msgError0 = "Please selected File";
        private string msgError1 = "請選擇檔案";
        private string msgError2 = "请选择档案";
        private string msgSkype0 = "Please confirm installation Skype";
        private string msgSkype1 = "請確認是否安裝Skype";
        private string msgSkype2 = "请确认是否安装Skype";
        private string faceSelectFileError0 = "Please selected two File";
        private string faceSelectFileError1 = "請選擇兩個圖片";
        private string faceSelectFileError2 = "请选择两个图片";
        private int isLedIndex = 7;
        private bool isOpenCloseSN = true;
        private string saveZip0 = "Compression Completed";
        private string saveZip1 = "壓縮完成";
        private string saveZip2 = "压缩完成";

        #endregion

        #region Properties

        /// <summary>
        /// Has no initializer, so it is still 0 when the constructor passes it to Version.
        /// IsWhiteBalance needs it to equal 21.
        /// </summary>
        private int version;

        /// <summary>
        /// Builds a new WindowInteropHelper on every read. The handle it returns is only meaningful
        /// once ParentWin exists and has been shown.
        /// </summary>
        public nint ParentHandle
        {
            get { return new WindowInteropHelper(ParentWin).Handle; }
        }

        /// <summary>
        /// Supplied by the hosting code. When it is null, ParentWin returns null and dialogs get no
        /// owner.
        /// </summary>
        public Func<Window> GetParentWin;
        public Window ParentWin
        {
            get
            {
                if (GetParentWin != null) return GetParentWin();
                else return null;
            }
        }

        public WinTip winTip;

        /// <summary>
        /// The setter hands the crop to the device before it stores the flag and raises IsSimCard.
        /// It does not compare the old and new value, so assigning the same value again reapplies
        /// the rectangle and notifies again.
        /// </summary>
        public bool IsSimCard
        {
            get { return this.isSimCard; }
            set
            {
                Rect none = new Rect(0d, 0d, 0d, 0d);
                // The card rectangle runs from (0.37, 0.383) to (0.644, 0.638), that is 0.37 +
                // 0.274 and 0.383 + 0.255, with its centre near (0.507, 0.51). The all-zero
                // rectangle is what gets passed when the flag is cleared.
                Rect card = new Rect(0.37, 0.383, 0.274, 0.255);
                this.videoInput.SetDeviceSrcRect(value ? card : none);
                this.isSimCard = value;
                OnPropertyChanged("IsSimCard");
            }
        }

        public bool IsLEDControl
        {
            get { return this.isLEDControl; }
            set
            {
                this.isLEDControl = value;
                OnPropertyChanged("IsLEDControl");
            }
        }

        public bool IsLEDControl2
        {
            get { return this.isLEDControl2; }
            set
            {
                this.isLEDControl2 = value;
                OnPropertyChanged("IsLEDControl2");
            }
        }

        /// <summary>
        /// Computed from lang on every read. This getter raises no change notification of its own.
        /// </summary>
        public bool IsParameter
        {
            get { return this.lang == 0; }
        }

        public bool IsLangSelect
        {
            get { return this.lang != 2; }
        }

        public bool IsWhiteBalance
        {
            get
            {
                // Exact, case-sensitive string comparison against two device type ids. Any other
                // DeviceType value makes the result false.
                bool supported = this.videoInput.DeviceType.Equals("1a3c1025") || this.videoInput.DeviceType.Equals("1a3c1007");
                // Both conditions must hold: a listed device and version equal to 21.
                return supported && this.version == 21;
            }
        }
        #endregion

        #region Constructor
        public ViewModel()
        {
            // Copies the version field, still 0 at this point, through the Version property.
            Version = version;
            assemblyInfo = System.Reflection.Assembly.GetEntryAssembly().GetName();
            // The per-user folder is Documents\DaltaTix, and the config and property files live
            // inside it as Config.ini and Propertices.ini.
            this.pathMain = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
            this.pathMain = System.IO.Path.Combine(this.pathMain, AppName);
            this.ConfigPath = System.IO.Path.Combine(this.pathMain, ConfigName);
            this.PropPath = System.IO.Path.Combine(this.pathMain, PropName);

            // Fallback chain for the snapshot root: Pictures first, then Documents, then Desktop.
            // Each is tried only if the one before it returned an empty string. "Snapshot" is then
            // appended, giving for example <Pictures>\Snapshot.
            this.DefaultFolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyPictures);
            if (string.IsNullOrEmpty(this.DefaultFolder))
                this.DefaultFolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
            if (string.IsNullOrEmpty(this.DefaultFolder))
                this.DefaultFolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.DesktopDirectory);
            this.DefaultFolder = System.IO.Path.Combine(this.DefaultFolder, "Snapshot");

            // Uses the folder of the running process's main module rather than the current
            // directory, so the relative resource paths resolve next to the executable whatever
            // the working directory is.
            this.startupPath = System.IO.Path.GetDirectoryName(System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName);
            this.exeExtend = System.IO.Path.Combine(this.startupPath, this.exeExtend);
            this.defaultINI = System.IO.Path.Combine(this.startupPath, this.defaultINI);
            this.defaultProp = System.IO.Path.Combine(this.startupPath, this.defaultProp);
            this.docHelpPath = System.IO.Path.Combine(this.startupPath, this.docHelpPath);

            // Runs only after every path field above has been made absolute, so configuration
            // loading sees final paths.
            this.InitializeConfig("Main");
            this.InitializeProperty();

            // Sized 7 by 10 from the key arrays. This must come after configuration loading and
            // before anything reads devicePropertices.
            this.devicePropertices = new DevicePropertices(this.keyCtrl.Length, this.keyPropertices.Length);

            this.imgMagickPath = System.IO.Path.Combine(this.startupPath, imgMagickPath);

            this.PhotoList = new ObservableCollection<PhotoData>();

            // The MICR model folder is loaded only if it exists. When it is missing, nothing is
            // selected and no error is raised here.
            this.micrModel = System.IO.Path.Combine(this.startupPath, this.micrModel);
            if (System.IO.Directory.Exists(this.micrModel))
                Micr.SelectModel(this.micrModel);

            for (int i = 0; i < this.fileOcrXml.Length; i++)
                this.fileOcrXml[i] = System.IO.Path.Combine(this.startupPath, this.fileOcrXml[i]);

            this.PathARModel = System.IO.Path.Combine(this.startupPath, this.PathARModel);
            this.MPrint = new ModelPrint();
            this.MViewer = new ModelViewer();

            // Created here but not started. With the default AutoReset it fires once a second
            // after it is started.
            recordTimer = new System.Timers.Timer(1000) { };
            recordTimer.Elapsed += new ElapsedEventHandler(recordTimer_Elapsed);

            // Seeded from the millisecond part of the current time, a value from 0 to 999.
            this.random = new System.Random(DateTime.Now.Millisecond);
        }

        #endregion

        #region Button Image implementations

        /// <summary>
        /// Modal print window bound to MPrint and owned by ParentWin. It blocks until closed.
        /// </summary>
        public void ShowPrintDialog()
        {
            var printerWindow = new WinPrinter() { DataContext = this.MPrint, Owner = this.ParentWin };
            printerWindow.ShowDialog();
        }
        /// <summary>
        /// Multi-select image picker that opens in SaveFolder. It returns every chosen path, or
        /// null if the user cancels.
        /// </summary>
        public string[] OpenFilesDialog()
        {
            System.Windows.Forms.OpenFileDialog dlg = new System.Windows.Forms.OpenFileDialog();
            dlg.Filter = "Image file|*.jpg;*.jpeg;*.bmp;*.png;*.tif;*.tiff";
            dlg.Multiselect = true;
            dlg.InitialDirectory = this.SaveFolder;
            if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                return dlg.FileNames;
            }
            return null;
        }

        /// <summary>
        /// Single-file version of OpenFilesDialog with the same image filter and starting folder.
        /// It returns null on cancel.
        /// </summary>
        public string  OpenFileDialog()
        {
            System.Windows.Forms.OpenFileDialog dlg = new System.Windows.Forms.OpenFileDialog();
            dlg.Filter = "Image file|*.jpg;*.jpeg;*.bmp;*.png;*.tif;*.tiff";
            dlg.InitialDirectory = this.SaveFolder;
            if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                return dlg.FileName;
            }
            return null;
        }

        /// <summary>
        /// The caller's filter string is passed straight to the dialog, and no starting folder is
        /// set here. It returns null on cancel.
        /// </summary>
        public string OpenFileDialog(string filter)
        {
            System.Windows.Forms.OpenFileDialog dlg = new System.Windows.Forms.OpenFileDialog();
            dlg.Filter = filter;
            if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                return dlg.FileName;
            }
            return null;
        }

        /// <summary>
        /// Select the Tiff, PDF or ZIP filename to save
        /// </summary>
        public string SaveFileDialog(string ext)
        {
            System.Windows.Forms.SaveFileDialog dlg = new System.Windows.Forms.SaveFileDialog();

            // ext must match ".tif", ".pdf" or ".zip" exactly, case included. Any other value
            // leaves Filter unset.
            if (ext == ".tif")
                dlg.Filter = "Tiff|*.tif";
            else if (ext == ".pdf")
                dlg.Filter = "PDF|*.pdf";
            else if (ext == ".zip")
                dlg.Filter = "ZIP|*.zip";


            if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                return dlg.FileName;
            }
            // Cancelling returns string.Empty rather than the null that the open-file helpers
            // return, so callers test for empty.
            return string.Empty;
        }
        /// <summary>
        /// Opens the window modelessly. The open flag is set after Show and cleared by the Closed
        /// handler.
        /// </summary>
        public void ShowDevelop()
        {
            WinDevelop develop = new WinDevelop();
            develop.DataContext = this;
            develop.Owner = this.ParentWin;
            develop.Closed += (sender, e) => { this.isDevelopOpened = false; };
            develop.Show();
            this.isDevelopOpened = true;
        }

        /// <summary>
        /// Select the Doc filename to save  
        /// </summary>
        /// <returns></returns>
        public string SaveDocDialog()
        {
            System.Windows.Forms.SaveFileDialog dlg = new System.Windows.Forms.SaveFileDialog();
            // Three filter entries, Word, TXT and PDF. Cancel returns string.Empty.
            dlg.Filter = "Word|*.doc|TXT|*.txt|PDF|*.pdf";
            if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                return dlg.FileName;
            }
            return string.Empty;
        }
        #endregion

        #region Interface UI - Commands
        private RelayCommand _GrabWhiteImage;
        public ICommand CM_GrabWhiteImage
        {
            get
            {
                // When the parameter is the string "GRAB", the command captures a white image and
                // stops. Any other parameter, including null or a non-string, acts only when
                // background removal is on. In that case it calls ReturnWhiteImageSet if the white
                // image file is missing, or loads that file as the device background if it exists.
                // With background removal off, nothing happens. No can-execute is given, so the
                // command is always enabled.
                return _GrabWhiteImage ?? (_GrabWhiteImage = new RelayCommand(
                (arg) =>
                {
                    if (arg as string == "GRAB")
                    {
                        this.GrabWhiteImage(false);
                        return;
                    }
                    if (this.isBackRemovalChecked)
                    {
                        if (!File.Exists(WhiteImagePath))
                        {
                            ReturnWhiteImageSet();
                            return;
                        }
                        this.videoInput.LoadDeviceBackgroundFile(WhiteImagePath);
                        return;
                    }
                }));
            }
        }

        private RelayCommand _ShowDevicePage;
        public ICommand CM_ShowDevicePage
        {
            get
            {
                // After the device property pages close, RefreshExpFlag runs so the exposure state
                // reflects any change made there. The command is enabled only while isCamOpened is
                // true.
                return _ShowDevicePage ?? (_ShowDevicePage = new RelayCommand(
                (arg) =>
                {
                    this.videoInput.ShowDevicePages();
                    this.RefreshExpFlag();
                },
                () => this.isCamOpened));
            }
        }

        private RelayCommand _ShowDevicePage2nd;
        public ICommand CM_ShowDevicePage2nd
        {
            get
            {
                // The can-execute checks videoInput2nd for null before reading IsCamOpened, so the
                // second device's pages can only open once that input exists and its camera is
                // open.
                return _ShowDevicePage2nd ?? (_ShowDevicePage2nd = new RelayCommand(
                (arg) => this.videoInput2nd.ShowDevicePages(),
                () => videoInput2nd != null && videoInput2nd.IsCamOpened));
            }
        }

        private RelayCommand _ShowWatermark;
        public ICommand CM_ShowWatermark
        {
            get
            {
                // The can-execute is false while the watermark window is open, which keeps it to
                // one instance. Closing the window resets the flag and re-enables the command.
                return _ShowWatermark ?? (_ShowWatermark = new RelayCommand(
                (arg) =>
                {
                    WinWatermark watermarkWindow = new WinWatermark();
                    watermarkWindow.DataContext = this;
                    watermarkWindow.Owner = this.ParentWin;
                    watermarkWindow.Closed += (sender, e) => { this.isWatermarkOpened = false; };
                    watermarkWindow.Show();
                    this.isWatermarkOpened = true;
                },
                () => this.isWatermarkOpened == false));
            }
        }

        private RelayCommand _ExportAsPDF;
        public ICommand CM_ExportAsPDF
        {
            get
            {
                return _ExportAsPDF ?? (_ExportAsPDF = new RelayCommand(
                (arg) =>
                {
                    // The parameter must be a boxed int. Unboxing null throws
                    // NullReferenceException, and unboxing any other type throws
                    // InvalidCastException. 1 saves the opened file, 2 saves with barcodes to
                    // .pdf, 3 saves all photos, and every other number takes the default path,
                    // SavePhotoDataAsPDF.
                    switch ((int)arg)
                    {
                        case 1:
                            this.SaveOpenFileAsPDF();
                            break;
                        case 2:
                            this.SavePhotoDataWithBarcode(".pdf");
                            break;
                        case 3:
                            this.SaveAllPhotoDataAsPDF();
                            break;
                        default:
                            this.SavePhotoDataAsPDF();
                            break;
                    }

                }));
            }
        }
        #endregion Interface UI - Commands

    }
}
