/*
 * Partial view-model code that turns camera frames into a list of detected barcodes, and exposes
 * the capture options for page merging, deskewing, automatic grabbing and watermarks to data
 * binding. Each frame callback copies the frame into a buffer and hands it to one background
 * worker; the worker scans it and keeps a bounded queue of distinct barcodes. After a new barcode
 * arrives, the worker rebuilds the bound list and marks one entry using the rule picked by
 * selectedFormSpIndex. Most option setters store a field, raise change notifications, and for
 * deskew and watermark alignment push the new value straight to videoInput. Radio-style boolean
 * properties map onto one integer field each.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DaltaTix.VideoControl;
using System.Windows;
using System.Drawing.Printing;
using System.Windows.Media;
using System.ComponentModel;
using System.IO;
using System.Windows.Resources;
using System.Diagnostics;
using System.Windows.Forms;
using System.Xml.Linq;
using System.Drawing.Imaging;



namespace DaltaTix
{
    public partial class ViewModel : ViewModelBase
    {
        #region  二维码

        public List<BarcodeModel> BarcodeList { get; set; }

        public string SpreadSheetIntelliText { get; set; }

        /// <summary>
        /// Also raises SelectedBarcodeModel, because that property is derived from this index and
        /// has no backing field of its own.
        /// </summary>
        public int SelectedBarcodeIndex
        {
            get { return selectedBarcodeIndex; }
            set { selectedBarcodeIndex = value; OnPropertyChanged("SelectedBarcodeIndex"); OnPropertyChanged("SelectedBarcodeModel"); }
        }

        public BarcodeModel SelectedBarcodeModel
        {
            get
            {
                // Any negative index means nothing is selected. A non-negative index is used
                // unchecked, so it must be below BarcodeList.Count, and BarcodeList must not be
                // null.
                if (selectedBarcodeIndex < 0)
                    return null;

                return BarcodeList[selectedBarcodeIndex];
            }
        }

        /// <summary>
        /// Unwraps the models to their BarcodeInfo values and applies the same selection rule.
        /// </summary>
        private string BarcodeSelector(BarcodeModel[] barcodes, int method)
        {
            return BarcodeSelector(barcodes.Select(b => b.BarcodeInfo).ToArray(), method);
        }

        /// <summary>
        /// Returns the barcode string chosen by rule `method`. Every branch ends in First or Last,
        /// so the array must be non-empty; the worker only calls this after checking Any(). Values
        /// other than 0, 1 and 2 fall to the default branch.
        /// </summary>
        private string BarcodeSelector(BarcodeInfo[] barcodes, int method)
        {
            switch (method)
            {
                // top
                case 0:
                    {
                        // OrderBy keeps ties in their input order. With Last, the code with the
                        // largest whole-number Top wins, and the later one wins among equal tops.
                        var orderT = barcodes.OrderBy(b => (int)b.Position.Top);
                        return orderT.Last().Barcode;
                    }
                // distance
                case 1:
                    {
                        // Builds a reference point from the largest Right and smallest Top over
                        // all codes. Each code is ranked by the distance from its TopRight corner
                        // to that point. For example, with the point at (500,10), a code whose
                        // corner is at (490,10) (distance 10) beats one at (300,40) (distance
                        // about 202).
                        Point point = new Point(barcodes.Max(b => b.Position.Right), barcodes.Min(b => b.Position.Top));
                        var pairDist = barcodes.Select(b => new { barcode = b.Barcode, distance = point - b.Position.TopRight });
                        var orderDist = pairDist.OrderBy(b => b.distance.Length);

                        // preview text
                        var first = previewBarcodes != null ? orderDist.FirstOrDefault(b => b.barcode == SpreadSheetIntelliText) : null;
                        if (first != null)
                            return first.barcode;

                        return orderDist.First().barcode;
                    }
                // preview text
                case 2:
                    {
                        // Matches on BarcodeText rather than Barcode. If no code matches, it falls
                        // back to the first code in input order.
                        var first = barcodes.Where(b => b.BarcodeText == SpreadSheetIntelliText).Select(b=>b.Barcode);
                        if (first.Count() <= 0)
                            return barcodes.First().Barcode;
                        return first.First();
                    }
                // none
                case 3:
                default:
                    return barcodes.First().Barcode;
            }
        }

        /// <summary>
        /// The index is reset before the list is dropped. Any listener that reads
        /// SelectedBarcodeModel then gets null through the negative-index branch instead of
        /// indexing into the old list.
        /// </summary>
        private void ClearBarcodeList()
        {
            barcodeQueue.Clear();
            SelectedBarcodeIndex = -1;
            BarcodeList = null;
            OnPropertyChanged("BarcodeList");
        }

        /// <summary>
        /// Created lazily on first use, then reused for every frame the worker scans.
        /// </summary>
        private BarcodeR barcodeTool
        {
            get
            {
                if (_barcodeTool == null)
                {
                    _barcodeTool = new BarcodeR();
                }
                return _barcodeTool;
            }
        }

        /// <summary>
        /// The worker is built once with its DoWork handler attached, and that handler runs off the
        /// UI thread. It also shares barcodeQueue with ClearBarcodeList.
        /// </summary>
        private BackgroundWorker barcodeWorker
        {
            get
            {
                if (_barcodeWorker == null)
                {
                    _barcodeWorker = new BackgroundWorker();
                    _barcodeWorker.DoWork += (s, e) =>
                    {
                        FrameInfo frame = e.Argument as FrameInfo;
                        if (frame == null) return;
                        // Frames without a pixel buffer are ignored, and so are frames where the
                        // scanner reports zero or fewer codes.
                        if (frame.Buffer == null) return;

                        int barcodeNum = barcodeTool.ScanBarcodeFromBuffer(frame.Buffer);
                        if (barcodeNum <= 0) return;

                        var barcodeInfos = new BarcodeInfo[barcodeNum];
                        for (int i = 0; i < barcodeNum; i++)
                        {
                            BarcodeInfo info = new BarcodeInfo();
                            info.Barcode = barcodeTool.GetBarcodeString(i);
                            Rect rect = barcodeTool.GetBarcodePosition(i);
                            // Replaces the top with the frame height minus the reported top, so Y
                            // is measured from the opposite edge. For example, height 480 and top
                            // 100 give Y = 380. The rect keeps its height.
                            rect.Y = frame.Height - rect.Top;
                            info.Position = rect;
                            info.CodeType = barcodeTool.GetBarcodeType(i);
                            info.CodeTypeName = barcodeTool.GetBarcodeTypeName(info.CodeType);

                            barcodeInfos[i] = info;
                        }

                        // add barcode in list
                        bool isNewBarcode = false;
                        foreach (var barcode in barcodeInfos)
                        {
                            // Codes are unique by their string. A code already in the queue is
                            // neither moved nor refreshed, so it keeps its original position and
                            // rectangle.
                            var exist = barcodeQueue.FirstOrDefault(b => b.Barcode == barcode.Barcode);
                            if (exist == null)
                            {
                                // The queue holds at most barcodeQueueCapacity entries. When it is
                                // full, the oldest entry is dropped before the new one is added.
                                if (barcodeQueue.Count >= barcodeQueueCapacity)
                                {
                                    barcodeQueue.Dequeue();
                                }

                                barcodeQueue.Enqueue(barcode);

                                // changed
                                isNewBarcode = true;
                            }
                        }

                        // show list
                        if (barcodeQueue.Count <= 0)
                            return;
                        // The list is rebuilt and re-selected only when this frame added at least
                        // one new string. Frames that only repeat known codes leave the bound list
                        // untouched.
                        if (!isNewBarcode)
                            return;

                        // Keeps only entries whose CodeType is 6. This query is lazy, so every
                        // time it is enumerated it creates new BarcodeModel objects.
                        var barcodeModels = barcodeQueue.Where(b=> b.CodeType == 6).Select(b => new BarcodeModel() { BarcodeInfo = b });
                        // Reversing puts the most recently added codes first in the bound list.
                        BarcodeList = barcodeModels.Reverse().ToList();

                        // automatic selection
                        var result = barcodeModels.Any() ? BarcodeSelector(barcodeModels.ToArray(), selectedFormSpIndex) : null;
                        var selected = BarcodeList.FirstOrDefault(b => b.BarcodeInfo.Barcode == result);
                        if (selected != null)
                        {
                            selected.IsSelected = true;
                        }

                        OnPropertyChanged("BarcodeList");

                    };
                }
                return _barcodeWorker;
            }
        }

        /// <summary>
        /// Created once and handed to the video source, which calls it with the raw frame pointer,
        /// size, channel count and row step.
        /// </summary>
        private VideoInput.FrameCallback frameCallback
        {
            get
            {
                if (_frameCallback == null)
                {
                    _frameCallback = (IntPtr buffer, int width, int height, int channels, int step, IntPtr param) =>
                        {
                            idxCallback++;

                            // While a scan is still running, the frame is skipped rather than
                            // queued, so at most one frame is processed at a time. idxCallback
                            // still counts every callback, including skipped ones.
                            if (barcodeWorker.IsBusy) return;

                            // Copies the native frame into a managed byte array before the async
                            // start. The worker therefore never reads the callback's pointer after
                            // the callback returns.
                            byte[] output = BarcodeR.CreateDIB(buffer, width, height, channels, step);
                            barcodeWorker.RunWorkerAsync(new FrameInfo() { Buffer = output, Width = width, Height = height });
                        };
                }
                return _frameCallback;
            }
        }

        #endregion

        #region merge

        public bool IsMergeEnabled
        {
            get { return isMergeEnabled; }
            set { isMergeEnabled = value; OnPropertyChanged("IsMergeEnabled"); }
        }

        public bool IsMergeChecked
        {
            get { return isMergeChecked; }
            set { isMergeChecked = value; OnPropertyChanged("IsMergeChecked"); }
        }

        /// <summary>
        /// 0=horizontal; 1=vertical; 2=four
        /// </summary>
        public int MergeMethod
        {
            get { return mergeMethod; }
            // Also notifies the three radio properties derived from mergeMethod, so all bound
            // buttons refresh together.
            set { mergeMethod = value; OnPropertyChanged("MergeMethod"); OnPropertyChanged("IsMergeHorizontal"); OnPropertyChanged("IsMergeVertical"); OnPropertyChanged("IsMergeFour"); }
        }

        public bool IsMergeHorizontal
        {
            get { return mergeMethod == 0; }
            // Setting false is ignored. Only the button being checked changes MergeMethod, which
            // keeps exactly one of the three true for values 0–2.
            set { if (value)MergeMethod = 0; }
        }

        public bool IsMergeVertical
        {
            get { return mergeMethod == 1; }
            set { if (value)MergeMethod = 1; }
        }

        public bool IsMergeFour
        {
            get { return mergeMethod == 2; }
            set { if (value)MergeMethod = 2; }
        }

        public bool IsHeandPhoto
        {
            get { return isHeandPhoto; }
            set { isHeandPhoto = value; OnPropertyChanged("IsHeandPhoto"); }
        }

        /// <summary>
        /// NoMerge = 0, 1-2 Pages, PairPages, MergingFour
        /// </summary>
        public int IsMerge
        {
            get { return isMerge; }
            set { isMerge = value; OnPropertyChanged("IsMerge"); }
        }

        /// <summary>
        /// Values 1–9 number a 3×3 grid row by row: 1–3 are the top row (left, centre, right), 4–6
        /// the centre row and 7–9 the bottom row.
        /// </summary>
        public int WMergeAlign
        {
            get { return wMergeAlign; }
            set
            {
                wMergeAlign = value;

                // Every derived radio property is raised on each change, so the previously checked
                // position also clears in the view.
                OnPropertyChanged("WMergeAlign"); OnPropertyChanged("IsWMergeAlignLT");
                OnPropertyChanged("IsWMergeAlignCT"); OnPropertyChanged("IsWMergeAlignRT");
                OnPropertyChanged("IsWMergeAlignLC"); OnPropertyChanged("IsWMergeAlignCC"); OnPropertyChanged("IsWMergeAlignRC");
                OnPropertyChanged("IsWMergeAlignLB"); OnPropertyChanged("IsWMergeAlignCB"); OnPropertyChanged("IsWMergeAlignRB");
            }
        }

        public bool IsWMergeAlignLT
        {
            get { return wMergeAlign == 1; }
            // As with the other grid positions, a false value leaves the alignment unchanged.
            set { if (value) WMergeAlign = 1; }
        }
        public bool IsWMergeAlignCT
        {
            get { return wMergeAlign == 2; }
            set { if (value) WMergeAlign = 2; }
        }
        public bool IsWMergeAlignRT
        {
            get { return wMergeAlign == 3; }
            set { if (value) WMergeAlign = 3; }
        }
        public bool IsWMergeAlignLC
        {
            get { return wMergeAlign == 4; }
            set { if (value) WMergeAlign = 4; }
        }
        public bool IsWMergeAlignCC
        {
            get { return wMergeAlign == 5; }
            set { if (value) WMergeAlign = 5; }
        }
        public bool IsWMergeAlignRC
        {
            get { return wMergeAlign == 6; }
            set { if (value) WMergeAlign = 6; }
        }
        public bool IsWMergeAlignLB
        {
            get { return wMergeAlign == 7; }
            set { if (value) WMergeAlign = 7; }
        }
        public bool IsWMergeAlignCB
        {
            get { return wMergeAlign == 8; }
            set { if (value) WMergeAlign = 8; }
        }
        public bool IsWMergeAlignRB
        {
            get { return wMergeAlign == 9; }
            set { if (value) WMergeAlign = 9; }
        }
        #endregion

        public string SubFormat
        {
            get { return subFormat; }
            set { subFormat = value; OnPropertyChanged("SubFormat"); }
        }
        public string SubFormatDisplayName
        {
            get { return subFormatDisplayName; }
            set { subFormatDisplayName = value; OnPropertyChanged("SubFormatDisplayName"); OnPropertyChanged("HasSubFormat"); }
        }
        public bool HasSubFormat
        {
            get
            {
                // Depends on subFormat, but its change is announced only from the
                // SubFormatDisplayName setter. SubFormat should therefore be set before
                // SubFormatDisplayName.
                return !string.IsNullOrEmpty(subFormat);
            }
        }
        /// <summary>
        /// Converts a copy in the temp folder, leaving the caller's file in place. The conversion
        /// deletes its input once output exists, so only the temporary copy is removed.
        /// </summary>
        public string ImageMagickConvertTemp(string filename, string dstExt)
        {
            try
            {
                var tempfile = System.IO.Path.Combine(System.IO.Path.GetTempPath(), System.IO.Path.GetFileName(filename));
                // File.Copy is called without overwrite, so it throws if a file with the same name
                // is already in the temp folder. Any exception here or during conversion is shown
                // in a message box, and an empty string is returned.
                File.Copy(filename, tempfile);
                return ImageMagickConvert(tempfile, dstExt);
            }
            catch (Exception exp)
            {
                System.Windows.MessageBox.Show(exp.Message);
                return string.Empty;
            }
        }

        /// <summary>
        /// Converts to the current sub-format, using jpgLevel as the quality value.
        /// </summary>
        public string ImageMagickConvert(string filename)
        {
            return ImageMagickConvert(filename, subFormat, jpgLevel);
        }

        public string ImageMagickConvert(string filename, string dstExt, int quality = 0)
        {
            // storage
            string dstFile;
            // A ".raw" target is first written as a temporary ".tif" and renamed after the
            // conversion. Every other extension is written straight to the next output name.
            switch (dstExt)
            {
                case ".raw":
                    dstFile = GetTempFilename(".tif");
                    break;

                default:
                    dstFile = GetNextFilename(dstExt);
                    break;
            }

            string arguments;
            switch (dstExt)
            {
                // Only JPEG 2000 output gets a quality argument. For example, quality 80 gives
                // "-quality 80" between the quoted input and output paths.
                case ".jp2":
                    arguments = string.Format("-quality {0}", quality);
                    break;

                default:
                    arguments = string.Empty;
                    break;
            }

            // convert
            using (Process imgMagick = new Process())
            {
                imgMagick.StartInfo.FileName = imgMagickPath;
                imgMagick.StartInfo.Arguments = string.Format("\"{0}\" {1} \"{2}\"", filename, arguments, dstFile);
                imgMagick.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                imgMagick.StartInfo.CreateNoWindow = true;

                // Runs ImageMagick hidden and blocks the calling thread until the process exits.
                // The exit code is not read; success is judged only by whether the output file
                // exists.
                imgMagick.Start();
                imgMagick.WaitForExit();
            }

            // delete temp
            if (File.Exists(dstFile))
            {
                // Once output exists, the input file is deleted, so callers must not rely on the
                // source path afterwards.
                if (File.Exists(filename))
                {
                    File.Delete(filename);
                }

                // convert raw
                switch (dstExt)
                {
                    case ".raw":
                        // Moves the intermediate ".tif" to a ".raw" output name and returns that
                        // new path.
                        string dst2 = GetNextFilename(dstExt);
                        File.Move(dstFile, dst2);
                        dstFile = dst2;
                        break;
                }

                return dstFile;
            }
            else
            {
                // If no output was produced, the input is left as it was and its path is returned,
                // so the caller gets the unconverted file.
                return filename;
            }
        }

        #region deskew

        public bool IsDeskewTwoPass
        {
            get { return isDeskewTwoPass; }
            set 
            { 
                isDeskewTwoPass = value;
                // The flag is pushed to the device before the change notification, so the video
                // side already uses the new value when the view updates.
                videoInput.SetDeskewTwoPass(isDeskewTwoPass);
                OnPropertyChanged("IsDeskewTwoPass"); 
            }
        }

        /// <summary>
        /// boolean
        /// </summary>
        public bool IsDeskewChecked
        {
            get { return isDeskewChecked; }
            set
            {
                isDeskewChecked = value;
                // Turns deskew on or off for both the preview and the device output together.
                videoInput.SetDeskewPreview(isDeskewChecked);
                videoInput.SetDeviceDeskew(isDeskewChecked);
                OnPropertyChanged("IsDeskewChecked");
            }
        }
            
        /// <summary>
        /// 0--With Invert Clipping
        /// 1--With PreserveBox
        /// </summary>
        public int DeskewMethod
        {
            get { return deskewMethod; }
            set 
            { 
                deskewMethod = value;
                // The device receives the method and both preserve values as one call. The
                // PreserveX and PreserveY setters repeat the same call, so all three stay in sync
                // with the device.
                videoInput.SetDeviceDeskewSetting(deskewMethod, deskewPreserveX, deskewPreserveY);
                OnPropertyChanged("DeskewMethod");
                OnPropertyChanged("IsDeskewBlack");
                OnPropertyChanged("IsDeskewWhite");
            }
        }

        /// <summary>
        /// 0 is the method described above as invert clipping, bound as the "black" choice.
        /// </summary>
        public bool IsDeskewBlack
        {
            get { return deskewMethod == 0; }
            set
            {
                if (value)
                    DeskewMethod = 0;
            }
        }

        /// <summary>
        /// 1 is the preserve-box method, bound as the "white" choice.
        /// </summary>
        public bool IsDeskewWhite
        {
            get { return deskewMethod == 1; }
            set
            {
                if (value)
                    DeskewMethod = 1;
            }
        }

        public int DeskewPreserveX
        {
            get { return deskewPreserveX; }
            set 
            { 
                deskewPreserveX = value;
                videoInput.SetDeviceDeskewSetting(deskewMethod, deskewPreserveX, deskewPreserveY);
                OnPropertyChanged("DeskewPreserveX"); 
            }
        }

        public int DeskewPreserveY
        {
            get { return deskewPreserveY; }
            set 
            { 
                deskewPreserveY = value;
                videoInput.SetDeviceDeskewSetting(deskewMethod, deskewPreserveX, deskewPreserveY);
                OnPropertyChanged("DeskewPreserveY"); 
            }
        }
        #endregion

        #region AutoGrab

        public bool IsAutoGrabChecked
        {
            get { return isAutoGrabChecked; }
            set
            {
                // If StartAutoGrab fails, the setter returns before storing the value or raising
                // any notification. The flag stays false and the button label does not change.
                if (value)
                {
                    if (!StartAutoGrab())
                        return;
                }
                else
                {
                    // Unchecking stops the device grab only when a grab was actually started.
                    if (grabsInfo.isStart)
                        StopAutoGrab();
                }

                isAutoGrabChecked = value; OnPropertyChanged("IsAutoGrabChecked"); OnPropertyChanged("AutoGrabState");
            }
        }

        public bool IsAutoGrabVisibility
        {
            get { return isAutoGrabVisibility; }
            set { isAutoGrabVisibility = value; OnPropertyChanged("IsAutoGrabVisibility"); }
        }
        
        public string AutoGrabState
        {
            get
            {
                // The label offers the opposite action: Stop while grabbing, Start otherwise.
                if (isAutoGrabChecked)
                    return STRING_Stop;
                else
                    return STRING_Start;
            }
        }

        public int GrabIntervalTimer 
        {
            get { return grabIntervalTimer; }
            set { grabIntervalTimer = value; OnPropertyChanged("GrabIntervalTimer"); }
        }

        public int GrabIntervalSmart
        {
            get { return grabIntervalSmart; }
            set { grabIntervalSmart = value; OnPropertyChanged("GrabIntervalSmart"); }
        }

        public int GrabsInterval
        {
            get { return grabsInterval; }
            // Intervals below 1 are ignored silently and leave the previous value, so the interval
            // is always at least 1 second.
            set { if (value < 1) return; grabsInterval = value; OnPropertyChanged("GrabsInterval"); }
        }

        /// <summary>
        /// 0--timer
        /// 1--smart
        /// </summary>
        public int GrabsMethod
        {
            get { return grabsMethod; }
            set
            {
                // Each method keeps its own remembered interval. The current interval is saved
                // into the slot of the method being left, then the slot of the new method is
                // loaded. For example, switching from timer at 5 to smart stores 5 in
                // grabIntervalTimer and shows grabIntervalSmart. A remembered value below 1 would
                // be rejected by GrabsInterval.
                if (grabsMethod == 0)
                    grabIntervalTimer = grabsInterval;
                else if(grabsMethod == 1)
                    grabIntervalSmart = grabsInterval;

                grabsMethod = value;
                GrabsInterval = IsTimerGrab ? grabIntervalTimer : grabIntervalSmart;

                OnPropertyChanged("GrabsMethod");
                OnPropertyChanged("IsTimerGrab");
                OnPropertyChanged("IsSmartGrab");
            }
        }
        public bool IsTimerGrab
        {
            get { return grabsMethod == 0; }
            set { if(value) GrabsMethod = 0; }
        }

        public bool IsSmartGrab
        {
            get { return grabsMethod == 1; }
            set { if (value) GrabsMethod = 1; }
        }

        public bool AG_IsBlackBoard
        {
            get { return aG_IsBlackBoard; }
            set { aG_IsBlackBoard = value; OnPropertyChanged("AG_IsBlackBoard"); OnPropertyChanged("AG_IsGrayBoard"); }
        }

        public bool AG_IsGrayBoard
        {
            // The gray board is simply the inverse of the black board. Unchecking it does nothing;
            // checking it clears the black flag.
            get { return !aG_IsBlackBoard; }
            set { if (value) AG_IsBlackBoard = false; }
        }

        public int AG_StableLow
        {
            get { return aG_StableLow; }
            set { aG_StableLow = value; OnPropertyChanged("AG_StableLow"); }
        }

        public int AG_StableHigh
        {
            get { return aG_StableHigh; }
            set { aG_StableHigh = value; OnPropertyChanged("AG_StableHigh"); }
        }

        public int AG_CellNum
        {
            get { return aG_CellNum; }
            set { aG_CellNum = value; OnPropertyChanged("AG_CellNum"); }
        }

        public int AG_CellSel
        {
            get { return aG_CellSel; }
            set { aG_CellSel = value; OnPropertyChanged("AG_CellSel"); }
        }

        public int AG_CellLowB
        {
            get { return aG_CellLowB; }
            set { aG_CellLowB = value; OnPropertyChanged("AG_CellLowB"); }
        }

        public int AG_CellLowG
        {
            get { return aG_CellLowG; }
            set { aG_CellLowG = value; OnPropertyChanged("AG_CellLowG"); }
        }

        public void StartAutoGrab(bool isTimer, int msec, string filePath, string fileExt)
        {
            // The low-intensity threshold passed to the device depends on the board colour:
            // aG_CellLowB for a black board, aG_CellLowG otherwise.
            int lowIntensity = aG_IsBlackBoard ? aG_CellLowB : aG_CellLowG;
            videoInput.StartAutoGrab(isTimer, msec, filePath, fileExt, aG_StableLow, aG_StableHigh, aG_CellNum, aG_CellSel, lowIntensity);
        }

        public bool StartAutoGrab()
        {
            // Blocks manual snapshots for the whole run. The flag is set back to true on the
            // failure path below and in StopAutoGrab.
            canSnapshot = false;

            var time = DateTime.Now;
            string tempPath = System.IO.Path.GetTempPath();
            // Names the work folder after the year and the two-digit month, day, hour and minute.
            // Two starts within the same minute therefore use the same folder under the temp path.
            string folder = string.Format("{0}{1:00}{2:00}{3:00}{4:00}", time.Year, time.Month, time.Day, time.Hour, time.Minute);
            folder = System.IO.Path.Combine(tempPath, folder);
            // Records the folder, file header, format and current auto-exposure state so that
            // StopAutoGrab can restore it. This is created before the folder exists.
            grabsInfo = new AutoGrabInfo(folder, FileHeader, SelectedFormat, SelectedFormatIndex, IsExpAutoChecked, SelectedFormatExt);

            try
            {
                if (!Directory.Exists(folder))
                    Directory.CreateDirectory(folder);
            }
            catch
            {
                canSnapshot = true;
                return false;
            }

            grabsInfo.isStart = true;
            // In book-scan mode, intervals of 6 seconds or less get 3 extra seconds. For example,
            // an interval of 4 gives 7000 ms, while 7 gives 7000 ms without the extra time.
            if (IsScanBookChecked && GrabsInterval <= 6)
            {
                // Files are written with the folder-plus-FileHeader path as the name prefix, and
                // the selected format is used as the extension.
                StartAutoGrab(IsTimerGrab, (GrabsInterval + 3) * 1000, System.IO.Path.Combine(folder, FileHeader) , SelectedFormat);
            }
            else
            {
                StartAutoGrab(IsTimerGrab, GrabsInterval * 1000, System.IO.Path.Combine(folder, FileHeader), SelectedFormat);
            }

            return true;
        }

        public void StopAutoGrab()
        {
            canSnapshot = true;
            // Restores the auto-exposure setting that was in effect when grabbing started.
            IsExpAutoChecked = grabsInfo.expState;

            try {
                videoInput.StopAutoGrab(); 
            } 
            finally { 
                try
                {
                    // The whole work folder and everything grabbed into it is deleted recursively,
                    // even if stopping the device threw. Errors during deletion are swallowed.
                    Directory.Delete(grabsInfo.folder, true);
                }
                catch
                {
                }
            }
        }

        #endregion

        #region watermark

        public string WMarkContent
        {
            get { return wMarkContent; }
            set { wMarkContent = value; OnPropertyChanged("WMarkContent"); }
        }

        public int WMarkTop
        {
            get { return (int)wMarkRect.Top; }
            // Top, Left, Height and Width are percentages of the image. Values outside 0–100 are
            // ignored without notifying.
            set { if (value < 0 || value > 100) return; wMarkRect.Y = value; OnPropertyChanged("WMarkTop"); }
        }
        public int WMarkLeft
        {
            get { return (int)wMarkRect.Left; }
            set { if (value < 0 || value > 100) return; wMarkRect.X = value; OnPropertyChanged("WMarkLeft"); }
        }
        public int WMarkHeight
        {
            get { return (int)wMarkRect.Height; }
            set { if (value < 0 || value > 100) return; wMarkRect.Height = value; OnPropertyChanged("WMarkHeight"); }
        }
        public int WMarkWidth
        {
            get { return (int)wMarkRect.Width; }
            set { if (value < 0 || value > 100) return; wMarkRect.Width = value; OnPropertyChanged("WMarkWidth"); }
        }

        public Rect WMarkRectRatio
        {
            get
            {
                // Rect is a struct, so scaling this copy leaves the stored percentages untouched.
                // It returns fractions, for example Left 20 and Width 50 give X 0.2 and Width 0.5.
                var rect = wMarkRect;
                rect.Scale(0.01, 0.01);
                return rect;
            }
        }

        public int WMarkSize
        {
            get { return wMarkSize; }
            // Any non-negative size is accepted; there is no upper bound.
            set { if (value < 0) return; wMarkSize = value; OnPropertyChanged("WMarkSize"); }
        }

        public int WMarkOpacity
        {
            get { return wMarkOpacity; }
            set { if (value < 0 || value > 100) return; wMarkOpacity = value; OnPropertyChanged("WMarkOpacity"); }
        }

        public System.Windows.Media.Color WMarkColor
        {
            get { return wMarkColor; }
            set { wMarkColor = value; OnPropertyChanged("WMarkColor"); }
        }

        public List<string> WMarkFonts
        {
            // Re-reads the installed font families on every get, so each read builds a new list of
            // names.
            get { return System.Drawing.FontFamily.Families.Select(f => f.Name).ToList(); }
        }

        public string WMarkFont
        {
            get { return wMarkFont; }
            set { wMarkFont = value; OnPropertyChanged("WMarkFont"); }
        }

        public int WMarkAlign
        {
            get { return wMarkAlign; }
            set
            {
                wMarkAlign = value;
                // Alignment is sent to the device before the radio properties are refreshed.
                videoInput.SetDeviceWatermarkAlign(wMarkAlign);

                OnPropertyChanged("WMarkAlign"); OnPropertyChanged("IsWMarkAlignLT");
                OnPropertyChanged("IsWMarkAlignCT"); OnPropertyChanged("IsWMarkAlignRT"); 
                OnPropertyChanged("IsWMarkAlignLC"); OnPropertyChanged("IsWMarkAlignCC"); OnPropertyChanged("IsWMarkAlignRC");
                OnPropertyChanged("IsWMarkAlignLB"); OnPropertyChanged("IsWMarkAlignCB"); OnPropertyChanged("IsWMarkAlignRB");
            }
        }
        public bool IsWMarkAlignLT
        {
            // Watermark alignment numbers the 3×3 grid column by column: 1–3 are the left column
            // (top, centre, bottom), 4–6 the centre column and 7–9 the right column. This differs
            // from WMergeAlign's row-by-row numbering.
            get { return wMarkAlign == 1; }
            set { if (value) WMarkAlign = 1; }
        }
        public bool IsWMarkAlignCT
        {
            get { return wMarkAlign == 4; }
            set { if (value) WMarkAlign = 4; }
        }
        public bool IsWMarkAlignRT
        {
            get { return wMarkAlign == 7; }
            set { if (value) WMarkAlign = 7; }
        }
        public bool IsWMarkAlignLC
        {
            get { return wMarkAlign == 2; }
            set { if (value) WMarkAlign = 2; }
        }
        public bool IsWMarkAlignCC
        {
            get { return wMarkAlign == 5; }
            set { if (value) WMarkAlign = 5; }
        }
        public bool IsWMarkAlignRC
        {
            get { return wMarkAlign == 8; }
            set { if (value) WMarkAlign = 8; }
        }
        public bool IsWMarkAlignLB
        {
            get { return wMarkAlign == 3; }
            set { if (value) WMarkAlign = 3; }
        }
        public bool IsWMarkAlignCB
        {
            get { return wMarkAlign == 6; }
            set { if (value) WMarkAlign = 6; }
        }
        public bool IsWMarkAlignRB
        {
            get { return wMarkAlign == 9; }
            set { if (value) WMarkAlign = 9; }
        }
        #endregion

        #region WMarkImage

        public string WMarkImgPath
        {
            get { return wMarkImgPath; }
            set { wMarkImgPath = value; OnPropertyChanged("WMarkImgPath"); }
        }

        public Rect WMarkImgRectRatio
        {
            get
            {
                // Same conversion as WMarkRectRatio: the 0–100 values of the struct copy become
                // 0–1 fractions, and the stored rectangle is left unchanged.
                var rect = wMarkImgRect;
                rect.Scale(0.01, 0.01);
                return rect;
            }
        }

        public int WMarkImgOpacity
        {
            get { return wMarkImgOpacity; }
            set { if (value < 0 || value > 100) return; wMarkImgOpacity = value; OnPropertyChanged("WMarkImgOpacity"); }
        }

        public int WMarkImgTop
        {
            get { return (int)wMarkImgRect.Top; }
            // Image watermark top and left are percentages, and values outside 0–100 are ignored.
            set { if (value < 0 || value > 100) return; wMarkImgRect.Y = value; OnPropertyChanged("WMarkImgTop"); }
        }
        public int WMarkImgLeft
        {
            get { return (int)wMarkImgRect.Left; }
            set { if (value < 0 || value > 100) return; wMarkImgRect.X = value; OnPropertyChanged("WMarkImgLeft"); }
        }
        #endregion
    }
}
