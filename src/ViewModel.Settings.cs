/*
 * Turns a release version number into feature flags and defaults, and moves scanner settings
 * between the bound properties, the videoInput device and two string dictionaries. SaveParameter
 * copies application options into ConfigParameter, while device-specific values travel through
 * DicPropertices. ReloadProperty rebuilds DicPropertices in layers: hard-coded defaults first,
 * then the defaultProp INI, then the user INI at PropPath. LoadPropertices calls ReloadProperty
 * and pushes the result onto the device and the view properties. SavePropertices reads the device
 * state back into DicPropertices and writes it to PropPath, so on the next reload those values are
 * read last and win. Values are kept as strings, with most booleans stored as "1" or "0" and a
 * blank device value meaning absent.
 */
using BitMiracle.LibTiff.Classic;
using Microsoft.Win32;
using DaltaTix.VideoControl;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace DaltaTix
{
    /// <summary>
    /// Object for MainWindow Bindings
    /// </summary>
    public partial class ViewModel : ViewModelBase
    {
        /// <summary>
        /// 对外RELEASE版本号
        /// </summary>
        public int Version
        {
            get
            {
                return version;
            }
            set
            {
                // The number is stored before the switch, so ReloadProperty, which switches on the
                // version field, sees the new value from now on.
                version = value;
                // Each case only switches on or off the funEnable entries it names and may change
                // a few defaults. Entries it does not name keep whatever they held before, so the
                // result depends on the array's earlier state. Numbers without a case, such as 21
                // or anything above 22, change no flag but still raise all the notifications
                // below.
                switch (version)
                {
                    case 1:

                        // Version 1 only turns on funEnable[0]. Version 4 below repeats this and
                        // also changes the export mode.
                        funEnable[0] = true;

                        break;
                    case 2:
                        // 选择301UF型号，设备解析度X/Y有所不同
                        DefaultFovX = 30.56f;
                        DefaultFovY = 22.99f;

                        Default2FovX = 45.21f;
                        Default2FovY = 34.07f;

                        // 开启对外放大功能
                        funEnable[1] = true;
                        break;
                    case 3:
                        funEnable[2] = true;
                        funEnable[3] = true;
                        funEnable[4] = true;
                        break;
                    case 4:
                        funEnable[0] = true;

                        // 同版本1，但默认转档方式为：“图档”
                        DocExportModeCtrl = 2;
                        DocExportModeMenu = 2;
                        break;
                    case 5:
                        // 默认转档方式为：“档图”
                        DocExportModeCtrl = 0;
                        DocExportModeMenu = 0;
                        break;
                    case 6:
                        funEnable[6] = true;
                        break;
                    case 7:
                        // Version 7 clears entries 8 through 14 as one block and turns on entry
                        // 15.
                        funEnable[8] = false;
                        funEnable[9] = false;
                        funEnable[10] = false;
                        funEnable[11] = false;
                        funEnable[12] = false;
                        funEnable[13] = false;
                        funEnable[14] = false;
                        funEnable[15] = true;

                        break;
                    case 8:
                        funEnable[7] = true;
                        break;
                    case 9:
                        funEnable[16] = true;   // 画质增强
                        funEnable[18] = true;   // 影像层叠处理
                        funEnable[19] = false;  // 对外软件放大功能
                        break;
                    case 10:
                        funEnable[17] = true;   // 影像侦测修边
                        break;
                    case 11:
                        funEnable[19] = false;   // 对外软件放大功能
                        break;
                    case 12:
                        funEnable[20] = false;   // 双向扫描
                        break;
                    case 13:
                        funEnable[21] = true;   // 更多字体预览模式
                        break;
                    case 14:
                        funEnable[22] = true;   // 多媒体播放
                        funEnable[5] = false;   // 关闭名片辨识
                        break;
                    case 15:
                        funEnable[13] = false;   // 关闭历史记录

                        // 通知单影像处理按钮
                        funEnable[23] = true;   // 特定表单处理
                        // Replaces the special-form choices with a new three-item list and selects
                        // index 0, so the selection points into the new list. It also expands the
                        // image-processing panel.
                        FormSpecialName = "通知單類型";
                        FormSpList = new List<string>() { "停車費", "罰單", "ETC通行費" };
                        SelectedFormSpIndex = 0;
                        IsImgProcessExpanded = true;
                        break;
                    case 16:
                        funEnable[24] = true;   // 胶卷动帧处理
                        break;
                    case 17:
                        funEnable[25] = true;   // 外拉匣取图保存
                        break;
                    case 18:
                        funEnable[5] = false;   // 关闭名片辨识
                        funEnable[26] = true;   // 文件前缀
                        funEnable[27] = true;   // 处理型扫描回调
                        // This is the only case in the setter that assigns ocrResultException.
                        ocrResultException = "加密狗设备未接入或驱动未安装";
                        break;
                    case 19:
                        funEnable[21] = true;   // 更多字体预览模式
                        break;
                    case 20:
                        funEnable[28] = true;   // 即时的区域进度条
                        break;
                    case 22:
                        funEnable[30] = true;   // 稳定低光
                        // history_buff changes only for version 22. Other versions leave it as it
                        // was.
                        history_buff = 200;     // 记录扫描数量
                        break;
                }

                #region NotifyChange
                // The listed feature properties are announced after the switch, whichever case
                // ran, so bindings re-read them all. A new property that depends on funEnable only
                // refreshes if its name is added to this list.
                OnPropertyChanged("Version");
                OnPropertyChanged("IsFunExtendEnabled");
                OnPropertyChanged("IsFunA3VisionEnabled");
                OnPropertyChanged("IsFunUISet1");
                OnPropertyChanged("IsFunUINormal");
                OnPropertyChanged("IsFunCustomHotkey");
                OnPropertyChanged("IsFunZoomEnabled");
                OnPropertyChanged("IsFunExtendExt");
                OnPropertyChanged("IsFunDevelop");
                OnPropertyChanged("IsFunWatermark");
                OnPropertyChanged("IsFunPDF");
                OnPropertyChanged("IsFunMultiTiff");
                OnPropertyChanged("IsFunPrint");
                OnPropertyChanged("IsFunAutoGrab");
                OnPropertyChanged("IsFunMerge");
                OnPropertyChanged("IsFunEnhance");
                OnPropertyChanged("IsFunPdfSp");
                OnPropertyChanged("IsFunOcrExportII");
                OnPropertyChanged("IsFunDateDirectory");
                OnPropertyChanged("IsFunHelpEnabled");
                OnPropertyChanged("IsFunRecord");
                OnPropertyChanged("IsFunResolution");
                OnPropertyChanged("IsFun2ndDevice");
                OnPropertyChanged("IsFunWebService");
                OnPropertyChanged("IsSupportModiOcr");
                OnPropertyChanged("IsFunSpecialForm");
                OnPropertyChanged("IsFunFilePrefixDoc");
                OnPropertyChanged("IsFunMugshot");
                OnPropertyChanged("IsFunOcrUseVideo");
                OnPropertyChanged("IsFunOcrResultException");
                #endregion
            }
        }

        /// <summary>
        /// 应用程序名称
        /// </summary>
        public string AppTitile
        {
            get
            {
                return appTitile;
            }


            set
            {
                appTitile = value;
                OnPropertyChanged("AppTitile");
            }
        }

        /// <summary>
        /// 程序集名称
        /// </summary>
        public string AsmName
        {
            get
            {
                // Read-only and taken from assemblyInfo, so nothing in this class raises a change
                // notification for it.
                return assemblyInfo.Name; //用于菜单-帮助-版本
            }

        }

        /// <summary>
        /// 程序集版本
        /// </summary>
        public string AppVersion
        {
            // Assembly version text, separate from the numeric Version property above that selects
            // features.
            get { return assemblyInfo.Version.ToString(); }
        }

        #region 转档方式的Binding属性_2013/5/22
        /// <summary>
        /// 转档方式(工具栏)
        /// </summary>
        public int DocExportModeCtrl
        {
            get
            {
                return docExportModeCtrl;
            }
            set
            {
                // There is no equality check, so assigning the same value still raises
                // PropertyChanged.
                docExportModeCtrl = value;
                OnPropertyChanged("DocExportModeCtrl");
            }
        }

        /// <summary>
        /// 转档方式(菜单)
        /// </summary>
        public int DocExportModeMenu
        {
            get
            {
                return docExportModeMenu;
            }
            set
            {
                docExportModeMenu = value;
                OnPropertyChanged("DocExportModeMenu");
            }
        }

        #endregion

        /// <summary>
        /// 预设白板图路径(依当前解析度比例选取 4x3 或 16x9)
        /// </summary>
        public string WhiteImagePath
        {
            get
            {
                // The aspect ratio is rounded to two places before matching. For 1920x1080, 1.777…
                // becomes 1.78; for 640x480, 1.333… becomes 1.33.
                int x = ResolutionX;
                int y = ResolutionY;
                double rate = (double)x / (double)y;

                rate = Math.Round(rate, 2);

                //格式完全符合
                if (rate == 1.33f)
                {
                    if (videoInput != null)
                    {
                        // The path is pathMain, a backslash, the ratio label such as 4x3, and then
                        // whiteImage appended directly with no separator.
                        return String.Format("{0}\\{1}x{2}{3}", pathMain, "4", "3", whiteImage);
                    }
                    else
                    {
                        return string.Empty;
                    }
                }
                else if (rate == 1.77f)
                {
                    if (videoInput != null)
                    {
                        return String.Format("{0}\\{1}x{2}{3}", pathMain, "16", "9", whiteImage);
                    }
                    else
                    {
                        return string.Empty;
                    }
                }
                else
                {
                    // Distance to each reference ratio. For 1.78, deltaA is about 0.45 and deltaB
                    // about 0.01, so 16x9 is chosen. A tie near 1.55 also goes to 16x9 because the
                    // test is strictly less-than. A height of zero makes rate infinite or NaN;
                    // both comparisons then fail and 16x9 is chosen.
                    double deltaA = Math.Max(1.33f, rate) - Math.Min(1.33f, rate);
                    double deltaB = Math.Max(1.77f, rate) - Math.Min(1.77f, rate);

                    //差异较小取相似值
                    if (deltaA < deltaB)
                    {
                        if (videoInput != null)
                        {
                            return String.Format("{0}\\{1}x{2}{3}", pathMain, "4", "3", whiteImage);
                        }
                        else
                        {
                            return string.Empty;
                        }
                    }
                    else
                    {
                        if (videoInput != null)
                        {
                            return String.Format("{0}\\{1}x{2}{3}", pathMain, "16", "9", whiteImage);
                        }
                        else
                        {
                            return string.Empty;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Restores the white-board reference images. If either file is missing from the current
        /// working directory, background removal is switched off and GrabWhiteImage(true) runs
        /// instead. Otherwise both files are copied, overwriting, into a folder named AppName under
        /// the user's Documents folder, and the device loads WhiteImagePath.
        /// Environment.CurrentDirectory is the working directory, which need not be the
        /// executable's folder.
        /// </summary>
        public void ReturnWhiteImageSet()
        {
            String appPath = Environment.CurrentDirectory;
            String path1 = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
            String appWhite1 = Path.Combine(appPath, "4x3_w.jpg");
            String appWhite2 = Path.Combine(appPath, "16x9_w.jpg");

            //1.由可执行档复制白板图
            if (!File.Exists(appWhite1) || !File.Exists(appWhite2))
            {
                IsBackRemovalChecked = false;
                GrabWhiteImage(true);
            }
            else
            {
                path1 = Path.Combine(path1, AppName);

                // 复制文件至成品目录
                String path1White1 = Path.Combine(path1, "4x3_w.jpg");
                String path1White2 = Path.Combine(path1, "16x9_w.jpg");

                // File.Copy overwrites existing targets but throws if the AppName folder does not
                // exist. Nothing here catches that, so the exception reaches the caller and the
                // device load below does not run.
                File.Copy(appWhite1, path1White1, true);
                File.Copy(appWhite2, path1White2, true);

                // WhiteImagePath is built from pathMain and the current resolution, not from
                // path1, so the file loaded is the one whose ratio matches the active format. A
                // null videoInput would throw on this call.
                videoInput.LoadDeviceBackgroundFile(WhiteImagePath);
            }
        }


        /// <summary>
        /// 保存格式化程序相关参数
        /// </summary>
        public void SaveParameter()
        {
            // Only fills the in-memory ConfigParameter entries and writes nothing to disk. An
            // exception shows its message and stops the copying: keys already assigned keep their
            // new values and the keys after the failing one keep their old ones.
            try
            {
                #region 保存文件存储位置&文件名 相关的设定值


                ConfigParameter["SaveFolder"] = SaveFolder;
                ConfigParameter["SaveFilename"] = FileHeader;

                // Indexes 0 to 5 are saved by format name, and any higher index saves SubFormat
                // instead. The raw index is stored next to it so both can be restored.
                ConfigParameter["SaveFormat"] = (SelectedFormatIndex <= 5) ? SelectedFormat : SubFormat;        // 保存文件格式(Tif,Bmp,Jpg,Png,Gif,Pdf)
                ConfigParameter["SaveFormatIndex"] = SelectedFormatIndex.ToString();    // 保存文件格式索引

                //配置文件摄影辨识设定值
                ConfigParameter["BarcodeEnable"] = BarcodeScanMethod.ToString();            //摄影辨识设定值
                ConfigParameter["BarcodeEncoding"] = BarcodeEncoding.ToString();        //条码编码


                #endregion

                #region 保存Ad-Grab 相关的设定值
                ConfigParameter["GrabsMethod"] = GrabsMethod.ToString();                //Grab方案

                // When timer mode is active, its live GrabsInterval is saved; otherwise the stored
                // GrabIntervalTimer is kept. Each mode therefore remembers its own interval while
                // the other is in use. The smart-grab pair below works the same way.
                if (IsTimerGrab) ConfigParameter["GrabsIntervalTimer"] = GrabsInterval.ToString();
                else ConfigParameter["GrabsIntervalTimer"] = GrabIntervalTimer.ToString();

                if (IsSmartGrab) ConfigParameter["GrabsIntervalSmart"] = GrabsInterval.ToString();
                else ConfigParameter["GrabsIntervalSmart"] = GrabIntervalSmart.ToString();

                ConfigParameter["MergeMethod"] = MergeMethod.ToString();                //Merge .Hor/.Ver
                ConfigParameter["JpgLevel"] = JpgLevel.ToString();                  //Jpeg压缩等级
                ConfigParameter["OcrLanguage"] = ocrLang.ToString();                    // 辨识语言
                ConfigParameter["DeskewMethod"] = DeskewMethod.ToString();              // Deskew方式
                ConfigParameter["DeskewPReservX"] = DeskewPreserveX.ToString();         // X保留值
                ConfigParameter["DeskewPReservY"] = DeskewPreserveY.ToString();         // Y保留值
                ConfigParameter["UiExpandFlag"] = UiExpandedFlag.ToString();            // Ui Expand状态

                ConfigParameter["IDFormIndex"] = SelectedIdType.ToString();             //名片辨识类型

                //证件辨识
                ConfigParameter["IdReaderChecked"] = IsIdReaderChecked == true ? "1" : "0";

                //视觉智能
                ConfigParameter["VisionLevel"] = VisionSize.ToString();          //视觉智能侦测率高位值

                //视频压缩格式
                ConfigParameter["CodecIndex"] = SelectedCodecIndex.ToString();

                //视频码率
                ConfigParameter["RecordBitRateIndex"] = SelectedBitRateIndex.ToString();

                //视频档格式
                ConfigParameter["RecordFormat"] = SelectedRecordFormatIndex.ToString();

                //旋转 
                ConfigParameter["Rotate"] = Rotate.ToString();

                //文件选项
                ConfigParameter["ColorMode"] = ColorMode.ToString();                //彩色模式
                // The thresholds and shadow values use default formatting. Only BinaryRate is
                // fixed to two decimals, so 0.456 is stored as "0.46".
                ConfigParameter["BI_ThresholdLow"] = BinaryLow.ToString();                //二值化RGB值底值
                ConfigParameter["BI_ThresholdHigh"] = BinaryHigh.ToString();            //二值化RGB值顶值
                ConfigParameter["BI_ShadowX"] = BinaryX.ToString();                //二值化横向脏污修正值
                ConfigParameter["BI_ShadowY"] = BinaryY.ToString();                //二值化纵向脏污修正值
                ConfigParameter["BI_CreanRate"] = BinaryRate.ToString("0.00");             //二值化去污比率

                ConfigParameter["FormSpecialIndex"] = SelectedFormSpIndex.ToString();   //特定表单处理类型

                ConfigParameter["ColorPreview"] = IsColorPreview == true ? "1" : "0";   //彩色画面预览

                //多页染翠
                ConfigParameter["MergeEnable"] = IsMergeChecked == true ? "1" : "0";        //多页染翠选项
                //歪斜校正
                ConfigParameter["DeskewEnable"] = IsDeskewChecked == true ? "1" : "0";      //歪斜校正选项
                //边框填白
                ConfigParameter["FillBorderEnable"] = IsFillBorder == true ? "1" : "0";     //边框填白
                //黑洞填白
                ConfigParameter["FillHoleEnable"] = IsFillHold == true ? "1" : "0";     //黑洞填白

                ConfigParameter["OcrEnable"] = isOcrChecked == true ? "1" : "0";        //OCR选项
                ConfigParameter["MicrEnable"] = IsMicrChecked == true ? "1" : "0";      //MICR选项

                //History Expand
                ConfigParameter["HistoryExpand"] = IsHistoryExpended == true ? "1" : "0";   //History Expand启用状态

                //Export Tiff with LZW
                ConfigParameter["TiffWithLzw"] = IsTiffWithLzw == true ? "1" : "0";     //Export Tiff with LZW旗标
                ConfigParameter["ThreadModel"] = IsThread == true ? "1" : "0";  //multithreading旗标

                #endregion

                #region 保存浮水印 相关的设定值

                //保存Rectangle类型(内含Left,Top,Width,Height)
                System.Windows.Rect rt = WMarkRectRatio;
                String fontName = WMarkFont;

                ConfigParameter["WMarkContent"] = WMarkContent;                 //浮水印内容

                // Watermark rectangles are stored as ratios with four decimals, so a Left of
                // 0.123456 becomes "0.1235". The image rectangle below follows the same format.
                ConfigParameter["WMarkTop"] = rt.Top.ToString("0.0000");        //浮水印离顶缘距离
                ConfigParameter["WMarkLeft"] = rt.Left.ToString("0.0000");      //浮水印离侧缘距离
                ConfigParameter["WMarkWidth"] = rt.Width.ToString("0.0000");      //浮水印区域宽度
                ConfigParameter["WMarkHeight"] = rt.Height.ToString("0.0000");    //浮水印区域高度

                ConfigParameter["WMarkFont"] = fontName;                        //浮水印字型
                ConfigParameter["WMarkSize"] = WMarkSize.ToString();       //浮水印字体大小
                ConfigParameter["WMarkColor"] = WMarkColor.ToString();    //浮水印颜色
                ConfigParameter["WMarkOpacity"] = WMarkOpacity.ToString();  //浮水印透明度
                ConfigParameter["WMarkAlign"] = WMarkAlign.ToString();      //浮水印对齐方式
                ConfigParameter["WMergeAlign"] = WMergeAlign.ToString();      //多页染翠对齐方式

                //保存Rectangle类型(内含Left,Top,Width,Height)
                System.Windows.Rect rtimg = WMarkImgRectRatio;

                // The image path is read from the wMarkImgPath field. Together with WMarkContent
                // it decides WMarkEnabled: "0" only when both are empty.
                ConfigParameter["WMarkImgPath"] = wMarkImgPath;                            //浮水印图片来源
                ConfigParameter["WMarkImgTop"] = rtimg.Top.ToString("0.0000");        //浮水印离顶缘距离
                ConfigParameter["WMarkImgLeft"] = rtimg.Left.ToString("0.0000");      //浮水印离侧缘距离
                ConfigParameter["WMarkImgWidth"] = rtimg.Width.ToString("0.0000");      //浮水印区域宽度
                ConfigParameter["WMarkImgHeight"] = rtimg.Height.ToString("0.0000");    //浮水印区域高度
                ConfigParameter["WMarkImgOpacity"] = WMarkImgOpacity.ToString();  //浮水印透明度

                //浮水印启用旗标
                ConfigParameter["WMarkEnabled"] = (string.IsNullOrEmpty(WMarkContent) && string.IsNullOrEmpty(wMarkImgPath)) ? "0" : "1";
                #endregion

                #region 保存实验室预览 相关的设定值

                #region 稳定低光
                //稳定低光
                ConfigParameter["AG_StableLow"] = AG_StableLow.ToString();
                #endregion

                #region 稳定高光
                ConfigParameter["AG_StableHigh"] = AG_StableHigh.ToString();
                #endregion

                #region 自动染翠设定值数值
                //自动染翠-计算等级(低、中、高)
                ConfigParameter["AG_CellSel"] = AG_CellSel.ToString();

                //自动染翠-色块数(1,4,9,16,25)
                ConfigParameter["AG_CellNum"] = AG_CellNum.ToString();

                //自动染翠-最低色块像素值(R/B)
                ConfigParameter["AG_CellLowB"] = AG_CellLowB.ToString();

                //自动染翠-最低色块像素值(G)
                ConfigParameter["AG_CellLowG"] = AG_CellLowG.ToString();

                //自动染翠-黑板模式
                ConfigParameter["AG_IsBlackBoard"] = AG_IsBlackBoard == true ? "1" : "0";

                #endregion

                #region 自动方向旗标/方式/阈值

                ConfigParameter["AR_Enabled"] = IsAutoRotate == true ? "1" : "0";                  // 启用旗标

                ConfigParameter["AR_Method"] = AR_Method.ToString();                             // 方法
                ConfigParameter["AR_M3Amount"] = AR_M3Amount.ToString();                         // M3牌数量测内部使用
                ConfigParameter["AR_M2Amount"] = AR_M2Amount.ToString();                         // 马挺张数侦测
                ConfigParameter["AR_M2Resize"] = AR_M2Resize.ToString();                         // 为了提升性能，resize用

                // Both area differences are rounded to two decimals, so 0.126 is written as
                // "0.13". The amount and resize values above use default formatting.
                ConfigParameter["AR_FirstArea"] = (AR_FirstArea).ToString("0.00");           // 各牌与马挺第一差值
                ConfigParameter["AR_SecondArea"] = (AR_SecondArea).ToString("0.00");           // 各牌与马挺第二差值

                #endregion

                #region 实时脏污 指纹去除 清除中央线 曲线校正旗标

                // The RemoveCentralLine key is fed from IsCleanShadow, so the key name and the
                // property name differ.
                ConfigParameter["CleanFinger"] = IsCleanFinger == true ? "1" : "0";
                ConfigParameter["RemoveCentralLine"] = IsCleanShadow == true ? "1" : "0";
                ConfigParameter["CorrectCurve"] = IsCorrectCurve == true ? "1" : "0";

                ConfigParameter["CFingerRed"] = CFingerRed.ToString();
                ConfigParameter["CFingerBlue"] = CFingerBlue.ToString();
                ConfigParameter["CFingerRange"] = CFingerRange.ToString();
                ConfigParameter["CFingerDistance"] = CFingerDistance.ToString("0.00");

                #endregion

                #region 警察证件摄影保存旗标/阈值
                ConfigParameter["MugshotEnable"] = IsMugshotChecked == true ? "1" : "0";
                ConfigParameter["MugshotThreshold"] = MugshotValue.ToString();
                #endregion

                #region FTP IP Account
                // A blank FTP host or address falls back to a fixed placeholder, and a blank
                // account to an empty string. Once these lines run, the three keys always hold
                // text.
                ConfigParameter["FTP_Host"] = string.IsNullOrEmpty(isFtpHost) ? "ftp://" : isFtpHost;
                ConfigParameter["FTP_IP"] = string.IsNullOrEmpty(isFtpIp) ? "255.0.0.0:21" : isFtpIp;
                ConfigParameter["FTP_Account"] = string.IsNullOrEmpty(isAccount) ? "" : isAccount;
                #endregion

                #region LED打光
                ConfigParameter["LED_Index"] = IsLedIndex.ToString();
                ConfigParameter["LED_Index2"] = IsLedIndex2.ToString();
                #endregion

                //文件名规则处理旗标
                ConfigParameter["SaveFileRule"] = IsSaveFileRule.ToString();

                ConfigParameter["SaveFile"] = SaveFile ? "1" : "0";

                //警察证件摄影遮罩类型
                ConfigParameter["SelectedMaskType"] = selectedMaskType.ToString();

                // DigitalScale mirrors IsFovMea. LoadPropertices reads it back but only ever uses
                // it to turn IsFovMea on.
                ConfigParameter["DigitalScale"] = IsFovMea ? "1" : "0";
                ConfigParameter["RGBFilter"] = IsRGBFilterChecked == true ? "1" : "0";
                ConfigParameter["WRGBFilterColor"] = WRGBFilterColor.ToString();
                ConfigParameter["WRGBFilterOpacity"] = WRGBFilterOpacity.ToString();

                // Both background-removal thresholds are stored with two decimals.
                ConfigParameter["NewBackgroundRemoval"] = IsNewBackRemovalChecked == true ? "1" : "0";
                ConfigParameter["NewBackgroundRemovalThreshold"] = nThreshold.ToString("0.00");
                ConfigParameter["NewBackgroundRemovalThreshold2"] = nThresholdB.ToString("0.00");

                //双向扫描（书籍模式）
                ConfigParameter["DoScanBook"] = IsScanBookChecked == true ? "1" : "0";
                ConfigParameter["ScanBookMethod"] = scanBookMethod.ToString();
                ConfigParameter["ScanBookMethodLR"] = ScanBookMethodLR == true ? "1" : "0";
                ConfigParameter["ScanBookMethodRL"] = ScanBookMethodRL == true ? "1" : "0";

                //书本歪斜
                ConfigParameter["DoHoughDeskew"] = IsHoughDeskewChecked == true ? "1" : "0";
                ConfigParameter["HoughDeskewMethod"] = houghDeskewMethod.ToString();
                ConfigParameter["HoughDeskewMethodBK"] = HoughDeskewMethodBK == true ? "1" : "0";
                ConfigParameter["HoughDeskewMethodWh"] = HoughDeskewMethodWh == true ? "1" : "0";
                // OcrLanguage2 stores the selected language index, separate from the OcrLanguage
                // value saved earlier from ocrLang.
                ConfigParameter["OcrLanguage2"] = selectedLangIndex.ToString();
                #endregion

                #region 保存设备参数 RealTime和DeviceCtrl的设定值
                // Device values are saved only while the camera is open, because they are read
                // from videoInput. With the camera closed, the DPI and EH_ keys keep whatever they
                // held before.
                if (IsCamOpened)
                {
                    //保存DPI值
                    ConfigParameter["DPI_X"] = CurrentDpi.Width.ToString("0.00");
                    ConfigParameter["DPI_Y"] = CurrentDpi.Height.ToString("0.00");

                    //即时画质调整
                    EnhanceParameter eh = videoInput.GetDeviceEnhance();

                    ConfigParameter["EH_Enable"] = eh.enhance == true ? "1" : "0";        //画质改善
                    ConfigParameter["EH_Hue"] = eh.hue.ToString();             //色相数值
                    ConfigParameter["EH_Saturate"] = eh.saturate.ToString();       //饱和数值
                    ConfigParameter["EH_Gain"] = eh.gain.ToString();           //增益数值
                    ConfigParameter["EH_Sharp"] = eh.sharp.ToString();         //锐化数值
                    ConfigParameter["EH_Smooth"] = eh.smooth.ToString();        //平滑数值
                    ConfigParameter["EH_Contrast"] = eh.contrast.ToString("0.00");        //对比数值
                    ConfigParameter["EH_Gamma"] = eh.gamma.ToString("0.00");           //伽玛数值
                    ConfigParameter["EH_SharpScale"] = eh.sharpScale.ToString("0.00");           //锐化比例
                    ConfigParameter["EH_SmoothSigma"] = eh.smoothSigma.ToString("0.00");           //平滑Sigma

                    // The key records a lock, so the flag is inverted: auto white balance on is
                    // saved as "0" and off as "1". The red, green and blue values come from the
                    // balance field, not from the GetDeviceEnhance result above.
                    ConfigParameter["EH_AutoWhiteBalance"] = balance.autoWhiteBalance == true ? "0" : "1";   //锁定白平衡
                    ConfigParameter["EH_Red"] = balance.red.ToString();                //锁定红色值
                    ConfigParameter["EH_Green"] = balance.green.ToString();              //锁定绿色值
                    ConfigParameter["EH_Blue"] = balance.blue.ToString();                //锁定蓝色值
                }


                #endregion
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// 载入画机参数 并进行重设
        /// </summary>
        public void LoadPropertices(string section)
        {
            //1.加载相关 InitINI内容 -key 和 -value   
            ReloadProperty(section);

            //2.选择设备输出转换接口
            string resolution = DicPropertices["Resolution"];
            // A blank Resolution key leaves the device's format untouched; otherwise the named
            // format is requested.
            if (!String.IsNullOrEmpty(resolution))
            {
                videoInput.SetDeviceFormatName(resolution);
            }

            //3.更新显示区X,Y 当前分辨率
            System.Windows.Size sz = videoInput.GetDeviceFormat();

            // The resolution is read back from the device rather than taken from the key, so
            // ResolutionX and ResolutionY match what the device reports after the request.
            ResolutionX = (int)sz.Width;
            ResolutionY = (int)sz.Height;

            //4.载入视频控制 参数
            for (int i = 0; i < keyCtrl.Length; i++)
            {
                // keyCtrl and the devicePropertices arrays are indexed in parallel. A blank value
                // marks the control absent with value 0. Text that does not parse, or a number
                // outside -32768 to 32767, also falls back to 0 but still counts as present.
                string ctrl = DicPropertices[keyCtrl[i]];
                devicePropertices.hasControl[i] = !String.IsNullOrEmpty(ctrl);
                devicePropertices.control[i] = 0;
                if (devicePropertices.hasControl[i])
                {
                    try
                    {
                        devicePropertices.control[i] = Convert.ToInt16(ctrl);
                    }
                    catch
                    {
                        devicePropertices.control[i] = 0;
                    }
                }

                // Indexes 4, 5 and 6 also get auto flags from the exposure, aperture and focus
                // auto keys. A blank key means off and any non-zero number means on. These parses
                // are outside the try block, so non-numeric text throws out of the method.
                switch (i)
                {
                    case 4:
                        devicePropertices.ctrlAuto[i] =
                            String.IsNullOrEmpty(DicPropertices["VC_ExposureAuto"])
                         ? false
                         : Convert.ToInt16(DicPropertices["VC_ExposureAuto"]) != 0;
                        break;
                    case 5:
                        devicePropertices.ctrlAuto[i] =
                            String.IsNullOrEmpty(DicPropertices["VC_ApertureAuto"])
                         ? false
                         : Convert.ToInt16(DicPropertices["VC_ApertureAuto"]) != 0;
                        break;
                    case 6:
                        devicePropertices.ctrlAuto[i] =
                             String.IsNullOrEmpty(DicPropertices["VC_FocusAuto"])
                          ? false
                          : Convert.ToInt16(DicPropertices["VC_FocusAuto"]) != 0;
                        break;
                }
            }

            //5.载入视频图像 参数
            for (int i = 0; i < keyPropertices.Length; i++)
            {
                // Unlike the control loop, a non-numeric image property has no fallback and throws
                // out of the method. Index 7 is additionally paired with VP_WBAuto for automatic
                // white balance.
                string properties = DicPropertices[keyPropertices[i]];
                devicePropertices.hasPropertices[i] = !String.IsNullOrEmpty(properties);
                devicePropertices.propertices[i] = (!devicePropertices.hasPropertices[i])
                                                    ? 0
                                                    : Convert.ToInt16(properties);

                //白平衡自动
                if (i == 7)
                {
                    devicePropertices.propAuto[i] =
                        String.IsNullOrEmpty(DicPropertices["VP_WBAuto"])
                     ? false
                     : Convert.ToInt16(DicPropertices["VP_WBAuto"]) != 0;
                }
            }
            // All control and image values go to the device in one call, after both loops have
            // filled devicePropertices.
            videoInput.SetDevicePropertices(devicePropertices);

            //曝光补偿
            string expLatest = DicPropertices["NI_CustomExposure"];

            // These two parses have no blank check. ReloadProperty seeds the keys with 200 and 220
            // (high becomes 240 for version 6), so they only fail if an INI file replaces the
            // seeds with text that does not parse.
            NiExpLow = Convert.ToInt16(DicPropertices["NI_ExpLow"]);
            NiExpHigh = Convert.ToInt16(DicPropertices["NI_ExpHigh"]);

            // ExpAutoFlag is left unchanged when the key is blank.
            if (!String.IsNullOrEmpty(expLatest))
            {
                Int16 exp = Convert.ToInt16(expLatest);

                ExpAutoFlag = exp;
            }

            //HDR效果
            if (videoInput.IsHDRSupport)
            {
                // HDR values are applied only if the device supports HDR. Any value other than
                // "1", including blank, leaves HDR unchecked. The numeric HDR keys must parse, yet
                // ReloadProperty seeds them only for a few device sections.
                IsHDRChecked = DicPropertices["HDR_Enabled"] == "1";

                HDR_CtrlIndex = Convert.ToInt16(DicPropertices["HDR_CtrlIndex"]);
                HDR_Delay = Convert.ToSingle(DicPropertices["HDR_Delay"]);
                HDR_Value1 = Convert.ToInt16(DicPropertices["HDR_Value1"]);
                HDR_Value2 = Convert.ToInt16(DicPropertices["HDR_Value2"]);
                HDR_Value3 = Convert.ToInt16(DicPropertices["HDR_Value3"]);
            }

            //矫正开关
            if (videoInput.IsUndistortSupport)
            {
                // The undistortion settings are committed before the device switch is turned on.
                CommitUndistort();

                videoInput.SetDeviceUndistort(true);
            }

            //白板去除
            if (DicPropertices["BackgroundRemoval"] != "0")
            {
                // Any value other than "0", including blank, loads the white image. Only an
                // explicit "0" unchecks background removal.
                LoadWhiteImage();
            }
            else
            {
                IsBackRemovalChecked = false;
            }

            //Fov X
            if (!String.IsNullOrEmpty(DicPropertices["FOV_X"]))
            {
                // A blank FOV key leaves FovX or FovY at its current value. Non-numeric text
                // throws here.
                FovX = Convert.ToSingle(DicPropertices["FOV_X"]);
            }

            //Fov Y
            if (!String.IsNullOrEmpty(DicPropertices["FOV_Y"]))
            {
                FovY = Convert.ToSingle(DicPropertices["FOV_Y"]);
            }

            //Mirror X
            IsFlipX = DicPropertices["Mirror_Hor"] == "1";

            //Mirror Y
            IsFlipY = DicPropertices["Mirror_Ver"] == "1";

            //img2pdf 数位化测量开启/关闭
            if (ConfigParameter["DigitalScale"] != "0")
            {
                // This only switches measurement on. A "0" leaves IsFovMea as it was rather than
                // turning it off.
                IsFovMea = true;
            }
        }

        /// <summary>
        /// 启动或按下【恢复预设】重新载入Ini
        /// </summary>
        /// <param name="section">扫描机种代号</param>
        public void ReloadProperty(string section)
        {
            //重载初值
            foreach (string key in DicPropertices.Keys.ToArray())
            {
                // Every existing key is blanked while the key list itself is kept. The loop works
                // over a copied array of keys so the dictionary is not changed while its own key
                // collection is being enumerated.
                DicPropertices[key] = string.Empty;
            }

            //动态曝光=3/静态曝光=1
            expAutoFlagDefault = videoInput.IsDAECSupport ? (int)ExpFlag.All : (int)ExpFlag.IsExpChecked;

            #region DefaultIni
            // expAutoFlagDefault was just set from the device's DAEC support, and its text becomes
            // the first default for NI_CustomExposure.
            DicPropertices[ "NI_CustomExposure" ] = expAutoFlagDefault.ToString();      //自定义曝光效果

            DicPropertices[ "HDR_Enabled" ] = "0";                          //HDR效果  
            DicPropertices[ "NI_ExpLow" ] = "200";                          //HDR差动低光
            DicPropertices[ "NI_ExpHigh" ] = "220";                         //HDR差动高光
            DicPropertices[ "BackgroundRemoval" ] = "0";                    //无背景去除

            //根据Section个别更改
            switch ( section )
            {
                // Only the listed sections get HDR defaults: the first four share one set and the
                // last two another. Any other section leaves the HDR keys blank unless an INI file
                // fills them, and LoadPropertices parses those keys when the device supports HDR.
                case "ac83460":
                    DicPropertices[ "HDR_CtrlIndex" ] = "10";
                    DicPropertices[ "HDR_Value1" ] = "-50";
                    DicPropertices[ "HDR_Value2" ] = "0";
                    DicPropertices[ "HDR_Value3" ] = "50";
                    DicPropertices[ "HDR_Delay" ] = "1.0";
                    break;
                case "1a3c0820":
                case "1a3c4420":
                case "1a3c4820":
                    DicPropertices[ "HDR_CtrlIndex" ] = "10";
                    DicPropertices[ "HDR_Value1" ] = "-50";
                    DicPropertices[ "HDR_Value2" ] = "0";
                    DicPropertices[ "HDR_Value3" ] = "50";
                    DicPropertices[ "HDR_Delay" ] = "1.0";
                    break;
                case "1a3c010d":
                    DicPropertices[ "HDR_CtrlIndex" ] = "4";
                    DicPropertices[ "HDR_Value1" ] = "-1";
                    DicPropertices[ "HDR_Value2" ] = "-2";
                    DicPropertices[ "HDR_Value3" ] = "-3";
                    DicPropertices[ "HDR_Delay" ] = "1.0";
                    break;
                case "1a3c440d":
                    DicPropertices[ "HDR_CtrlIndex" ] = "4";
                    DicPropertices[ "HDR_Value1" ] = "-1";
                    DicPropertices[ "HDR_Value2" ] = "-2";
                    DicPropertices[ "HDR_Value3" ] = "-3";
                    DicPropertices[ "HDR_Delay" ] = "1.0";
                    break;
            }

            //根据Version个别更改
            switch ( version )
            {
                // The version adjustments run after the section defaults and before any INI file
                // is read, so an INI value still overrides them.
                case 6:
                    DicPropertices[ "NI_ExpLow" ] = "200";         //HDR差动低光
                    DicPropertices[ "NI_ExpHigh" ] = "240";        //HDR差动高光
                    break;
                case 7:
                    DicPropertices[ "NI_CustomExposure" ] = "1";    //自定义曝光效果
                    break;
            }
            #endregion

            //读取ini中value 回传件IpIni的DicPropertices
            IniTool.LoadINI( section, DicPropertices, defaultProp );

            //尝试读取自定义曝光预设值
            try
            {
                // These defaults are read after the defaultProp file but before the user file at
                // PropPath, so they reflect the shipped defaults, not the user's saved values. A
                // parse failure is ignored and leaves expAutoFlagDefault at the value computed
                // from DAEC support.
                if ( !String.IsNullOrEmpty( DicPropertices[ "NI_CustomExposure" ] ) )
                {
                    expAutoFlagDefault = Convert.ToInt16( DicPropertices[ "NI_CustomExposure" ] );
                }
            }
            catch
            {
            }

            // One try covers all six reads, so a bad FOV_X skips every read after it and its
            // message is shown. Size.Parse expects width and height text such as "100,50". After
            // this block the user file at PropPath is loaded over everything.
            try
            {
                if ( !String.IsNullOrEmpty( DicPropertices[ "FOV_X" ] ) )
                {
                    DefaultFovX = Convert.ToSingle( DicPropertices[ "FOV_X" ] );
                }

                if ( !String.IsNullOrEmpty( DicPropertices[ "FOV_Y" ] ) )
                {
                    DefaultFovY = Convert.ToSingle( DicPropertices[ "FOV_Y" ] );
                }

                if ( !String.IsNullOrEmpty( DicPropertices[ "FOV2_X" ] ) )
                {
                    Default2FovX = Convert.ToSingle( DicPropertices[ "FOV2_X" ] );
                }

                if ( !String.IsNullOrEmpty( DicPropertices[ "FOV2_Y" ] ) )
                {
                    Default2FovY = Convert.ToSingle( DicPropertices[ "FOV2_Y" ] );
                }


                if ( !String.IsNullOrEmpty( DicPropertices[ "FOVA3_Size" ] ) )
                {
                    FOVA3 = System.Windows.Size.Parse( DicPropertices[ "FOVA3_Size" ] );
                }

                if ( !String.IsNullOrEmpty( DicPropertices[ "FOVA4_Size" ] ) )
                {
                    FOVA4 = System.Windows.Size.Parse( DicPropertices[ "FOVA4_Size" ] );
                }
            }
            catch ( Exception ex )
            {
                MessageBox.Show( ex.Message );
            }

            //覆盖使用者自订值,读取打光Ini中Value
            IniTool.LoadINI( section, DicPropertices, PropPath );
        }

        /// <summary>
        /// 将当前设备参数值 保存至配置档
        /// </summary>
        public void SavePropertices()
        {
            //不在生产机种进行任何写档工作
            if ( videoInput.DeviceType == "0" )
            {
                // A DeviceType of "0" returns before anything is read or written, so neither
                // DicPropertices nor the INI file changes.
                return;
            }

            //1.将当前值回置DicPropertices
            try
            {

                //从 videoInput 拉取 ViewModel
                devicePropertices = videoInput.GetDevicePropertices();

                //视频控制 参数
                for ( int i = 0; i < keyCtrl.Length; i++ )
                {
                    // The devicePropertices field has just been replaced by the device's current
                    // values. An absent control is saved as blank text, which LoadPropertices
                    // reads back as absent with value 0, so presence and value make the round trip
                    // together.
                    DicPropertices[ keyCtrl[i] ] = ( devicePropertices.hasControl[i] ) ? devicePropertices.control[i].ToString() : string.Empty;
                    switch ( i )
                    {
                        case 4:
                            // The auto flags for indexes 4 to 6 are blank when the control is
                            // absent and otherwise "1" or "0", matching the blank-means-off rule
                            // on load.
                            DicPropertices[ "VC_ExposureAuto" ] = ( devicePropertices.hasControl[i] ) ? ( devicePropertices.ctrlAuto[i] ? "1" : "0" ) : string.Empty;
                            break;
                        case 5:
                            DicPropertices[ "VC_ApertureAuto" ] = ( devicePropertices.hasControl[i] ) ? ( devicePropertices.ctrlAuto[i] ? "1" : "0" ) : string.Empty;
                            break;
                        case 6:
                            DicPropertices[ "VC_FocusAuto" ] = ( devicePropertices.hasControl[i] ) ? ( devicePropertices.ctrlAuto[i] ? "1" : "0" ) : string.Empty;
                            break;
                    }
                }

                //视频画质调整 参数
                for ( int i = 0; i < keyPropertices.Length; i++ )
                {
                    DicPropertices[ keyPropertices[i] ] = ( devicePropertices.hasPropertices[i] ) ? devicePropertices.propertices[i].ToString() : string.Empty;

                    //白平衡自动
                    if ( i == 7 )
                    {
                        // The white-balance auto flag follows the same presence rule as the value
                        // at index 7.
                        DicPropertices[ "VP_WBAuto" ] = ( devicePropertices.hasPropertices[i] ) ? ( devicePropertices.propAuto[i] ? "1" : "0" ) : string.Empty;
                    }
                }

                // The custom exposure flag, the device's current exposure and the two exposure
                // limits are all refreshed together.
                DicPropertices[ "NI_CustomExposure" ] = ExpAutoFlag.ToString();
                DicPropertices[ "NI_ExposureValue" ] = videoInput.GetDeviceExposure().ToString();

                DicPropertices[ "NI_ExpLow" ] = NiExpLow.ToString();
                DicPropertices[ "NI_ExpHigh" ] = NiExpHigh.ToString();

                //解析度
                DicPropertices[ "Resolution" ] = selectedResolutionIndex >= 0 ? resolutionList[selectedResolutionIndex] : string.Empty;

                //HDR 启动
                if ( IsHDREnabled )
                {
                    // HDR keys are refreshed only when HDR is enabled. Otherwise they keep what
                    // ReloadProperty and the INI files left and are saved unchanged. HDR_Delay is
                    // written with two decimals, so 1 becomes "1.00".
                    DicPropertices[ "HDR_Enabled" ] = ( IsHDRChecked == true ) ? "1" : "0";

                    DicPropertices[ "HDR_CtrlIndex" ] = HDR_CtrlIndex.ToString();
                    DicPropertices[ "HDR_Delay" ] = String.Format( "{0:0.00}", HDR_Delay );
                    DicPropertices[ "HDR_Value1" ] = HDR_Value1.ToString();
                    DicPropertices[ "HDR_Value2" ] = HDR_Value2.ToString();
                    DicPropertices[ "HDR_Value3" ] = HDR_Value3.ToString();
                }

                //白板去除效果
                DicPropertices[ "BackgroundRemoval" ] = isBackRemovalChecked == true ? "1" : "0";

                //获取当前AP FOV X/Y
                if ( IsCamOpened )
                {
                    // If vision is not at maximum, or the device zoom is anything other than 1
                    // (for example 2), the stored maximum FOV is saved instead of the current FovX
                    // and FovY. With the camera closed, FOV_X and FOV_Y keep their earlier values.
                    if ( IsVisionMax == false || DeviceZoomValue != 1d )
                    {
                        DicPropertices[ "FOV_X" ] = (fovMaxX).ToString( "0.00" );
                        DicPropertices[ "FOV_Y" ] = (fovMaxY).ToString( "0.00" );
                    }
                    else
                    {
                        DicPropertices[ "FOV_X" ] = FovX.ToString( "0.00" );
                        DicPropertices[ "FOV_Y" ] = FovY.ToString( "0.00" );
                    }
                }

                //翻转X
                DicPropertices[ "Mirror_Hor" ] = ( IsFlipX == true ) ? "1" : "0";

                //翻转Y
                DicPropertices[ "Mirror_Ver" ] = ( IsFlipY == true ) ? "1" : "0";

                //2.将DicPropertices值写入Config档
                SaveProperty( videoInput.DeviceType );
            }
            catch ( Exception ex )
            {
                MessageBox.Show( ex.Message );
            }
        }

        /// <summary>
        /// Passes DicPropertices and the given section to IniTool.SaveINI for PropPath, the file
        /// ReloadProperty reads last, so saved values override the built-in and defaultProp
        /// defaults on the next reload. A null dictionary writes nothing.
        /// </summary>
        public void SaveProperty( string section )
        {
            if ( DicPropertices != null )
            {
                IniTool.SaveINI( section, DicPropertices, PropPath );
            }
        }
    }
}
