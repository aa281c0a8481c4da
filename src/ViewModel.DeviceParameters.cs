/*
 * Binds scanner and camera settings to the WPF UI and sends them to the shared videoInput device
 * wrapper. Most settings are a field plus a property that raises OnPropertyChanged. Some setters
 * push their value to the device at once. Grouped settings (binarize, enhance, white balance,
 * undistort, recognition rotation) are only staged in fields until a Commit method sends the whole
 * group. InitializeVideoInput must run before any member that touches videoInput. CreateDeviceList
 * then fills the device list, and selecting an index closes the current device and opens the new
 * one on a background worker. MergeImage, AutoRotate and JpgToPdf process grabbed image files
 * through the same wrapper.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.IO;
using System.Threading;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Input;
using DaltaTix.VideoControl;

namespace DaltaTix
{
    public partial class ViewModel : ViewModelBase
    {
        /// <summary>
        /// Combines grabbed photos into one new file using the mode in MergeMethod. Modes 0 and 1
        /// take the first two entries of PhotoList and mode 2 takes the first four. Any other mode
        /// passes an empty input list to CombineImages. Any exception from the whole sequence is
        /// caught and reported with the STRING_Large message for the current language.
        /// </summary>
        public void MergeImage()
        {
            try
            {
                int method = MergeMethod;
                List<string> inputFiles = new List<string>();
                if (method == 0 || method == 1)
                {
                    // Too few photos shows the STRING_Less message in language 0, 1 or 2 and
                    // aborts before any file name is reserved; any other Lang value aborts
                    // silently.
                    if (PhotoList.Count < 2)
                    {
                        if (Lang == 0)
                            winTip.ShowMessage(STRING_Less0);
                        if (Lang == 1)
                            winTip.ShowMessage(STRING_Less1);
                        if (Lang == 2)
                            winTip.ShowMessage(STRING_Less2);

                        return;
                    }
                    else
                    {
                        // Only the first two photos in list order are used, even when more are
                        // present.
                        for(int i = 0 ; i< 2; i++)
                            inputFiles.Add(PhotoList[i].Filename);
                    }
                }
                if (method == 2)
                {
                    if (PhotoList.Count < 4)
                    {
                        if (Lang == 0)
                            winTip.ShowMessage(STRING_Less0);
                        if (Lang == 1)
                            winTip.ShowMessage(STRING_Less1);
                        if (Lang == 2)
                            winTip.ShowMessage(STRING_Less2);

                        return;
                    }
                    else
                    {
                        for (int i = 0; i < 4; i++)
                            inputFiles.Add(PhotoList[i].Filename);
                    }
                }
                // The ticket reserves the next output file name for the selected format; the
                // merged result is written straight to that name.
                TakePictureTicket ticket = new TakePictureTicket(GetNextFilename(SelectedFormat), SelectedFormat, "", false);
                string output = ticket.filename;
                // The result is handled only when CombineImages reports success; a false return
                // ends the method with no message.
                if (videoInput.CombineImages(inputFiles.ToArray(), output, method, 0))
                {
                    // Format indexes below 5, or extended formats that report support, get a
                    // thumbnail entry in the photo list; any other format is only announced as
                    // saved with its path.
                    if (SelectedFormatIndex < 5 || GetExtendExtSupport(SelectedFormatExt))
                    {
                        PhotoData newData = new PhotoData(ticket.filename, ticket.thumbnail, new PhotoData.SELECT_PHOTO_DATA(SelectPhotoData));
                        AddPhotoData(newData);
                        // On tab 1 the new photo is opened in the viewer and its recognition pages
                        // are flagged. RecogPageIndex ends on the last enabled kind, in the order
                        // barcode 0, OCR 1, MICR 2. For example, with barcode and OCR enabled and
                        // MICR off, it ends at 1.
                        if (SelectedTab == 1)
                        {
                            SelectedPhotoItem = newData;
                            ViewPhotoData();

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
                        winTip.ShowMessage(string.Format("{0}\n{1}", STRING_SaveComplete, ticket.filename));
                    }
                }
            }
            catch
            {
                // As with the count check, only Lang values 0 to 2 produce a message here.
                if (Lang == 0)
                    winTip.ShowMessage(STRING_Large0);
                if (Lang == 1)
                    winTip.ShowMessage(STRING_Large1);
                if (Lang == 2)
                    winTip.ShowMessage(STRING_Large2);
            }
        }
        /// <summary>
        /// Each flip setter stores the value and sends it to the device at once, before notifying
        /// the UI.
        /// </summary>
        public bool IsFlipX
        {
            get { return isFlipX; }
            set
            {
                isFlipX = value;
                videoInput.DeviceFlipX(isFlipX);
                OnPropertyChanged("IsFlipX");
            }
        }
        public bool IsFlipY
        {
            get { return isFlipY; }
            set
            {
                isFlipY = value;
                videoInput.DeviceFlipY(isFlipY);
                OnPropertyChanged("IsFlipY");
            }
        }

        /// <summary>
        /// The five Binary* properties only stage values for the UI; none reaches the device until
        /// CommitBinary runs.
        /// </summary>
        public float BinaryRate
        {
            get { return binaryRate; }
            set
            {
                binaryRate = value;
                OnPropertyChanged("BinaryRate");
            }
        }
        public int BinaryLow
        {
            get { return binaryLow; }
            set
            {
                binaryLow = value;
                OnPropertyChanged("BinaryLow");
            }
        }
        public int BinaryHigh
        {
            get { return binaryHigh; }
            set
            {
                binaryHigh = value;
                OnPropertyChanged("BinaryHigh");
            }
        }
        public int BinaryX
        {
            get { return binaryX; }
            set
            {
                binaryX = value;
                OnPropertyChanged("BinaryX");
            }
        }
        public int BinaryY
        {
            get { return binaryY; }
            set
            {
                binaryY = value;
                OnPropertyChanged("BinaryY");
            }
        }
        /// <summary>
        /// Sends all five staged binarize values to the device in one adaptive-binarize call.
        /// </summary>
        public void CommitBinary()
        {
            videoInput.SetBinarizeAdaptive(binaryRate, binaryX, binaryY, binaryLow, binaryHigh);
        }
        /// <summary>
        /// Setting through the properties keeps the UI bound to the defaults, and the final commit
        /// makes the device match them.
        /// </summary>
        public void SetBinaryDefault()
        {
            BinaryRate = defaultBinaryRate;
            BinaryHigh = defaultBinaryHigh;
            BinaryLow = defaultBinaryLow;
            BinaryX = defaultBinaryX;
            BinaryY = defaultBinaryY;
            CommitBinary();
        }
        /// <summary>
        /// Snapshots the current binarize values into the bi*Temp fields so that BinaryLeave can
        /// restore them later.
        /// </summary>
        public void BinaryEnter()
        {
            biRateTemp = binaryRate;
            biXTemp = binaryX;
            biYTemp = binaryY;
            biLowTemp = binaryLow;
            biHighTemp = binaryHigh;
        }
        /// <summary>
        /// Restores the snapshot from BinaryEnter and re-sends it, so values staged since then are
        /// dropped. If BinaryEnter never ran, whatever the temp fields hold is applied.
        /// </summary>
        public void BinaryLeave()
        {
            BinaryRate = biRateTemp;
            BinaryX = biXTemp;
            BinaryY = biYTemp;
            BinaryLow = biLowTemp;
            BinaryHigh = biHighTemp;
            CommitBinary();
        }
        // Enhance parameter group property
        public EnhanceParameter Enhance
        {
            // Replacing the whole group commits it to the device and then re-raises every EH_*
            // binding so the UI shows the new values.
            get { return enhance; }
            set
            {
                enhance = value;
                CommitEnhance();
                RefreshEnhance();
            }
        }
        /// <summary>
        /// Unlike the other EH_* setters, toggling the enhance switch commits the whole group to
        /// the device immediately.
        /// </summary>
        public bool EH_Enabled
        {
            get { return enhance.enhance; }
            set
            {
                enhance.enhance = value;
                CommitEnhance();
                OnPropertyChanged("EH_Enabled");
            }
        }
        /// <summary>
        /// This and the following EH_* setters only edit the staged enhance values; CommitEnhance
        /// or the Enhance setter must run before the device sees them.
        /// </summary>
        public float EH_Contrast
        {
            get { return enhance.contrast; }
            set
            {
                enhance.contrast = value;
                OnPropertyChanged("EH_Contrast");
            }
        }
        public int EH_Gain
        {
            get { return enhance.gain; }
            set
            {
                enhance.gain = value;
                OnPropertyChanged("EH_Gain");
            }
        }
        public float EH_Gamma
        {
            get { return enhance.gamma; }
            set
            {
                enhance.gamma = value;
                OnPropertyChanged("EH_Gamma");
            }
        }
        public int EH_Hue
        {
            get { return enhance.hue; }
            set
            {
                enhance.hue = value;
                OnPropertyChanged("EH_Hue");
            }
        }
        public int EH_Saturate
        {
            get { return enhance.saturate; }
            set
            {
                enhance.saturate = value;
                OnPropertyChanged("EH_Saturate");
            }
        }
        public int EH_Sharp
        {
            get { return enhance.sharp; }
            set
            {
                enhance.sharp = value;
                OnPropertyChanged("EH_Sharp");
            }
        }
        public float EH_SharpScale
        {
            get { return enhance.sharpScale; }
            set
            {
                enhance.sharpScale = value;
                OnPropertyChanged("EH_SharpScale");
            }
        }
        public int EH_Smooth
        {
            get { return enhance.smooth; }
            set
            {
                enhance.smooth = value;
                OnPropertyChanged("EH_Smooth");
            }
        }
        public float EH_SmoothSigma
        {
            get { return enhance.smoothSigma; }
            set
            {
                enhance.smoothSigma = value;
                OnPropertyChanged("EH_SmoothSigma");
            }
        }
        public float EH_Vignetting
        {
            get { return enhance.vignetting; }
            set
            {
                enhance.vignetting = value;
                OnPropertyChanged("EH_Vignetting");
            }
        }
        // Auto exposure group property
        public int ExpLevel
        {
            // ExpLevel mirrors the device exposure level. ExpAutoFlag and RefreshExpFlag reload it
            // from the device after each exposure mode change.
            get { return expLevel; }
            set
            {
                expLevel = value;
                OnPropertyChanged("ExpLevel");
            }
        }
        /// <summary>
        /// IsDAECEnabled and IsAECEnabled record device capability; OpenDevice sets them from
        /// videoInput, and RefreshExpFlag reads IsDAECEnabled to decide which device state to
        /// query.
        /// </summary>
        public bool IsDAECEnabled
        {
            get { return isDAECEnabled; }
            set
            {
                isDAECEnabled = value;
                OnPropertyChanged("IsDAECEnabled");
            }
        }
        public bool IsAECEnabled
        {
            get { return isAECEnabled; }
            set
            {
                isAECEnabled = value;
                OnPropertyChanged("IsAECEnabled");
            }
        }
        /// <summary>
        /// The custom exposure limits are passed to the device only when the ExpAutoFlag setter
        /// runs, not when these change.
        /// </summary>
        public int NiExpLow
        {
            get { return niExpLow; }
            set
            {
                niExpLow = value;
                OnPropertyChanged("NiExpLow");
            }
        }
        public int NiExpHigh
        {
            get { return niExpHigh; }
            set
            {
                niExpHigh = value;
                OnPropertyChanged("NiExpHigh");
            }
        }
        public int ExpAutoFlag
        {
            // The flag is exposed as an int for binding and cast back to ExpFlag in the setter.
            get { return (int)expAutoFlag; }
            set
            {
                expAutoFlag = (ExpFlag)value;
                // Three device modes follow from the bits. Exactly IsExpChecked and nothing else
                // turns custom exposure off and AEC/AGC on. Every bit of ExpFlag.All set enables
                // the custom exposure range. Any other combination, including IsUsingDaec without
                // IsExpChecked, turns both off.
                if (expAutoFlag.Equals(ExpFlag.IsExpChecked)) // AEC enabled
                {
                    videoInput.SetDeviceCustomExposure(false, niExpLow, niExpHigh);
                    videoInput.SetAecAndAgc(true);
                }
                else if (IsExpFlagEnabled(expAutoFlag, ExpFlag.All))
                {
                    videoInput.SetDeviceCustomExposure(true, niExpLow, niExpHigh); // AEC using the custom exposure range
                }
                else
                {
                    videoInput.SetAecAndAgc(false);
                    videoInput.SetDeviceCustomExposure(false, niExpLow, niExpHigh);
                }
                // The exposure level is read back after the mode change, and the dependent
                // read-only properties are notified so the bound checkboxes and label follow the
                // flag.
                ExpLevel = videoInput.GetDeviceExposureLevel();
                OnPropertyChanged("ExpAutoFlag");
                OnPropertyChanged("IsExpAutoChecked");
                OnPropertyChanged("IsUsingDaecChecked");
                OnPropertyChanged("ExpDisplayName");
            }
        }
        public bool IsExpAutoChecked
        {
            // True only when the IsExpChecked bit is set in the current flag.
            get { return IsExpFlagEnabled(expAutoFlag, ExpFlag.IsExpChecked); }
            set
            {
                // Going through ExpAutoFlag applies the changed bit to the device, not just to the
                // field.
                ExpAutoFlag = (int)EnableExpFlag(expAutoFlag, ExpFlag.IsExpChecked, value);
            }
        }
        public bool IsUsingDaecChecked
        {
            get { return IsExpFlagEnabled(expAutoFlag, ExpFlag.IsUsingDaec); }
            set
            {
                // Auto exposure is switched on first, so clearing the DAEC bit leaves plain auto
                // exposure active. Each of the two assignments triggers its own device update.
                IsExpAutoChecked = true;
                ExpAutoFlag = (int)EnableExpFlag(expAutoFlag, ExpFlag.IsUsingDaec, value);
            }
        }
        public string ExpDisplayName
        {
            get
            {
                // The label follows only the IsUsingDaec bit: STRING_AEC0 when clear, STRING_AEC1
                // when set.
                if (!IsExpFlagEnabled(expAutoFlag, ExpFlag.IsUsingDaec))
                    return STRING_AEC0;
                else
                    return STRING_AEC1;
            }
        }
        // White balance group property
        public WhiteBalance Balance
        {
            get { return balance; }
            set
            {
                // Assigning a whole balance commits it to the device and refreshes the EH_*
                // white-balance bindings.
                balance = value;
                AutoWhiteBalance = balance.autoWhiteBalance;
                CommitBalance();
                RefreshBalance();
            }
        }
        public bool AutoWhiteBalance
        {
            get { return autoWhiteBalance; }
            set
            {
                // The setter ignores the incoming value and derives the field from the inverse of
                // balance.autoWhiteBalance.
                autoWhiteBalance = !balance.autoWhiteBalance;
                OnPropertyChanged("AutoWhiteBalance");
            }
        }
        public bool EH_AutoWhiteBalance
        {
            get { return balance.autoWhiteBalance; }
            set
            {
                // The auto flag is sent to the device with the current channel values.
                balance.autoWhiteBalance = value;
                AutoWhiteBalance = balance.autoWhiteBalance;
                CommitBalance();
                // After switching auto on, the calling thread pauses for 1500 ms. The device's
                // resulting balance is then read back and applied through the Balance setter,
                // which commits it again and refreshes the channel bindings.
                if (balance.autoWhiteBalance)
                {
                    Thread.Sleep(1500);
                    balance = videoInput.GetDeviceWhiteBalance();
                    Balance = balance;
                }
                OnPropertyChanged("EH_AutoWhiteBalance");
            }
        }
        public int EH_Red
        {
            // The three channel setters only edit the staged balance; CommitBalance or the Balance
            // setter sends them.
            get { return balance.red; }
            set
            {
                balance.red = value;
                OnPropertyChanged("EH_Red");
            }
        }
        public int EH_Green
        {
            get { return balance.green; }
            set
            {
                balance.green = value;
                OnPropertyChanged("EH_Green");
            }
        }
        public int EH_Blue
        {
            get { return balance.blue; }
            set
            {
                balance.blue = value;
                OnPropertyChanged("EH_Blue");
            }
        }
        /// <summary>
        /// Re-raises the white-balance bindings after the balance object is replaced outside its
        /// property setters.
        /// </summary>
        public void RefreshBalance()
        {
            OnPropertyChanged("EH_AutoWhiteBalance");
            OnPropertyChanged("EH_Red");
            OnPropertyChanged("EH_Blue");
            OnPropertyChanged("EH_Green");
        }
        public void CommitBalance()
        {
            videoInput.SetDeviceWhiteBalance(balance);
        }
        /// <summary>
        /// Returns the balance as the device currently reports it, independent of the staged field.
        /// </summary>
        public WhiteBalance GetCommitBalance()
        {
            return videoInput.GetDeviceWhiteBalance();
        }
        public void RefreshEnhance()
        {
            OnPropertyChanged("EH_Enabled");
            OnPropertyChanged("EH_Contrast");
            OnPropertyChanged("EH_Gain");
            OnPropertyChanged("EH_Gamma");
            OnPropertyChanged("EH_Hue");
            OnPropertyChanged("EH_Saturate");
            OnPropertyChanged("EH_Sharp");
            OnPropertyChanged("EH_SharpScale");
            OnPropertyChanged("EH_Smooth");
            OnPropertyChanged("EH_SmoothSigma");
            OnPropertyChanged("EH_Vignetting");
        }
        /// <summary>
        /// Rebuilds the IsExpChecked bit from the device without calling the ExpAutoFlag setter, so
        /// nothing is written back to the device. With DAEC supported and its bit set, the
        /// custom-exposure enable state decides the bit. Otherwise the AEC/AGC state decides it.
        /// </summary>
        public void RefreshExpFlag()
        {
            if (IsDAECEnabled)
            {
                expAutoFlag = (IsUsingDaecChecked) ?
                    EnableExpFlag(expAutoFlag, ExpFlag.IsExpChecked, videoInput.GetDeviceCustomExposureEnable()) :
                    EnableExpFlag(expAutoFlag, ExpFlag.IsExpChecked, videoInput.GetAecAndAgc());
            }
            else
            {
                bool aec = videoInput.GetAecAndAgc();
                expAutoFlag = EnableExpFlag(expAutoFlag, ExpFlag.IsExpChecked, aec);
            }
            OnPropertyChanged("IsExpAutoChecked");
            // Read after the flag so the level shown matches the reloaded mode.
            ExpLevel = videoInput.GetDeviceExposureLevel();
        }
        public void CommitEnhance()
        {
            videoInput.SetDeviceEnhance(enhance);
        }
        public void SetDefaultEnhance()
        {
            // Goes through the Enhance setter, so the defaults are committed and every EH_*
            // binding refreshes.
            Enhance = DefaultEnhance;
        }

        public void SetDefaultProperty()
        {
            // Device defaults are applied first; re-applying the default exposure flag through its
            // setter then sets the exposure mode and refreshes the dependent bindings.
            videoInput.SetDefaultPropertices();
            ExpAutoFlag = expAutoFlagDefault;
        }
        public void CommitSRThreshold()
        {
            videoInput.SetDeviceCleanBackgroundThreshold(nThreshold);
        }
        /// <summary>
        /// Both clean-background thresholds are sent to the device as soon as they are set. The
        /// Commit and Set methods re-send the stored value without changing it.
        /// </summary>
        public float SRThreshold
        {
            get { return nThreshold; }
            set
            {
                nThreshold = value;
                videoInput.SetDeviceCleanBackgroundThreshold(nThreshold);
                OnPropertyChanged("SRThreshold");
            }
        }
        public void SetBackgroundThreshold()
        {
            videoInput.SetDeviceCleanBackgroundThreshold(nThreshold);
        }
        public void CommitSRThresholdB()
        {
            videoInput.SetDeviceCleanBackgroundThreshold2(nThresholdB);
        }
        public float SRThresholdB
        {
            get { return nThresholdB; }
            set
            {
                nThresholdB = value;
                videoInput.SetDeviceCleanBackgroundThreshold2(nThresholdB);
                OnPropertyChanged("SRThresholdB");
            }
        }
        public void SetBackgroundThresholdB()
        {
            videoInput.SetDeviceCleanBackgroundThreshold2(nThresholdB);
        }
        /// <summary>
        /// True only when every bit of y is also set in x.
        /// </summary>
        private bool IsExpFlagEnabled(ExpFlag x, ExpFlag y) { return (x & y).Equals(y); }
        /// <summary>
        /// Clearing is done by masking with ExpFlag.All with y's bits removed; setting ORs y in.
        /// The other bits of x are left as they were.
        /// </summary>
        private ExpFlag EnableExpFlag(ExpFlag x, ExpFlag y, bool enabled)
        {
            return (enabled == false) ?
                x & (ExpFlag.All ^ y) : x | y;
        }
        // HDR v2.0
        public bool IsHDREnabled
        {
            // IsHDREnabled records device support and is set by OpenDevice; IsHDRChecked is the
            // user's choice and is reset to false by ResetParameter.
            get { return isHDREnabled; }
            set
            {
                isHDREnabled = value;
                OnPropertyChanged("IsHDREnabled");
            }
        }
        public bool IsHDRChecked
        {
            get { return isHDRChecked; }
            set
            {
                isHDRChecked = value;
                OnPropertyChanged("IsHDRChecked");
            }
        }

        /// <summary>
        /// The AR_* values are staged here. CommitARPara sends the M2 and M3 values, and
        /// RotateGrabbedFileByThreeMethods passes the two area values on each call.
        /// </summary>
        public int AR_M3Amount
        {
            get { return aR_M3Amount; }
            set
            {
                aR_M3Amount = value;
                OnPropertyChanged("AR_M3Amount");
            }
        }
        public int AR_M2Amount
        {
            get { return aR_M2Amount; }
            set
            {
                aR_M2Amount = value;
                OnPropertyChanged("AR_M2Amount");
            }
        }
        public int AR_M2Resize
        {
            get { return aR_M2Resize; }
            set
            {
                aR_M2Resize = value;
                OnPropertyChanged("AR_M2Resize");
            }
        }

        public float AR_FirstArea
        {
            get { return aR_FirstArea; }
            set
            {
                aR_FirstArea = value;
                OnPropertyChanged("AR_FirstArea");
            }
        }
        public float AR_SecondArea
        {
            get { return aR_SecondArea; }
            set
            {
                aR_SecondArea = value;
                OnPropertyChanged("AR_SecondArea");
            }
        }
        public int AR_Method
        {
            get { return aR_Method; }
            set
            {
                aR_Method = value;
                OnPropertyChanged("AR_Method");
            }
        }
        /// <summary>
        /// The two undistort values reach the device only through CommitUndistort.
        /// </summary>
        public double UdLambda
        {
            get { return udLambda; }
            set
            {
                udLambda = value;
                OnPropertyChanged("UdLambda");
            }
        }
        public double UdIncrease
        {
            get { return udIncrease; }
            set
            {
                udIncrease = value;
                OnPropertyChanged("UdIncrease");
            }
        }
        /// <summary>
        /// The clean-finger, curve and shadow switches are each sent to the device as soon as they
        /// are set.
        /// </summary>
        public bool IsCleanFinger
        {
            get { return isCleanFinger; }
            set
            {
                isCleanFinger = value;
                videoInput.SetDeviceCleanFinger(isCleanFinger);
                OnPropertyChanged("IsCleanFinger");
            }
        }
        public bool IsCorrectCurve
        {
            get { return isCorrectCurve; }
            set
            {
                isCorrectCurve = value;
                videoInput.SetDeviceCorrectCurve(isCorrectCurve);
                OnPropertyChanged("IsCorrectCurve");
            }
        }
        public bool IsCleanShadow
        {
            get { return isCleanShadow; }
            set
            {
                isCleanShadow = value;
                videoInput.SetDeviceCleanShadow(isCleanShadow);
                OnPropertyChanged("IsCleanShadow");
            }
        }
        /// <summary>
        /// Changing any one clean-finger parameter re-sends all four together through
        /// CommitCleanFinger.
        /// </summary>
        public int CFingerRed
        {
            get { return cFingerRed; }
            set
            {
                cFingerRed = value;
                CommitCleanFinger();
                OnPropertyChanged("CFingerRed");
            }
        }
        public int CFingerBlue
        {
            get { return cFingerBlue; }
            set
            {
                cFingerBlue = value;
                CommitCleanFinger();
                OnPropertyChanged("CFingerBlue");
            }
        }
        public int CFingerRange
        {
            get { return cFingerRange; }
            set
            {
                cFingerRange = value;
                CommitCleanFinger();
                OnPropertyChanged("CFingerRange");
            }
        }
        public double CFingerDistance
        {
            get { return cFingerDistance; }
            set
            {
                cFingerDistance = value;
                CommitCleanFinger();
                OnPropertyChanged("CFingerDistance");
            }
        }
        /// <summary>
        /// The fill, mugshot and worker-thread settings are each sent to the device immediately on
        /// set.
        /// </summary>
        public bool IsFillBorder
        {
            get { return isFillBorder; }
            set
            {
                isFillBorder = value;
                videoInput.SetDeviceFillBorder(isFillBorder);
                OnPropertyChanged("IsFillBorder");
            }
        }
        public bool IsFillHold
        {
            get { return isFillHold; }
            set
            {
                isFillHold = value;
                videoInput.SetDeviceFillHole(isFillHold);
                OnPropertyChanged("IsFillHold");
            }
        }
        public bool IsMugshotChecked
        {
            get { return isMugshotChecked; }
            set
            {
                isMugshotChecked = value;
                videoInput.SetDeviceMugshot(isMugshotChecked);
                OnPropertyChanged("IsMugshotChecked");
            }
        }
        public int MugshotValue
        {
            get { return mugshotValue; }
            set
            {
                mugshotValue = value;
                videoInput.SetDeviceMugshotThreshold(mugshotValue);
                OnPropertyChanged("MugshotValue");
            }
        }
        public bool IsThread
        {
            get { return isThread; }
            set
            {
                isThread = value;
                videoInput.SetWorkerThread(isThread);
                OnPropertyChanged("IsThread");
            }
        }

        /// <summary>
        /// Sends the staged M2 amount and resize and the M3 amount to the device's two
        /// recognition-rotation settings.
        /// </summary>
        public void CommitARPara()
        {
            videoInput.SetTypefaceAnnSettings(aR_M2Amount, aR_M2Resize);
            videoInput.SetTypefaceRadicalSettings(aR_M3Amount);
        }
        /// <summary>
        /// Rotates the file in place using the two staged area values. Any exception is swallowed,
        /// so a failed rotation leaves the file as it was with no report.
        /// </summary>
        public void RotateGrabbedFileByThreeMethods(string filename)
        {
            try
            {
                videoInput.RotateGrabbedFileByThreeMethods(filename, filename, aR_FirstArea, aR_SecondArea);
            }
            catch (System.Exception)
            {
            }
        }
        /// <summary>
        /// Picks the rotation routine by method number 0 to 4; any other number does nothing. Each
        /// routine writes back to the same file, and exceptions are swallowed.
        /// </summary>
        public void AutoRotate(string filename, int method)
        {
            try
            {
                switch (method)
                {
                    case 0: videoInput.RotateGrabbedFileByXml(filename, filename); break;
                    case 1: videoInput.RotateGrabbedFileByAnn(filename, filename); break;
                    case 2: videoInput.RotateGrabbedFileByRadical(filename, filename); break;
                    case 3: RotateGrabbedFileByThreeMethods(filename); break;
                    case 4: videoInput.RotateGrabbedFileByTwoMethods(filename, filename); break;
                }
            }
            catch (System.Exception)
            {
            }
        }
        /// <summary>
        /// Rewrites the file in place at the target DPI; unlike the rotation helpers, exceptions
        /// reach the caller.
        /// </summary>
        public void ResizeGrabbedFile(string input, Size targetDpi)
        {
            videoInput.ResizeGrabbedFileDPI(input, input, targetDpi);
        }
        /// <summary>
        /// Builds a PDF named outFilename inside folder from its jpg, tif, bmp and png files,
        /// ordered by creation time. Returns false if the folder is missing or the conversion
        /// fails, in which case nothing is cleared or deleted.
        /// </summary>
        public bool JpgToPdf(string folder, string outFilename)
        {
            DirectoryInfo di = new DirectoryInfo(folder);
            if (!di.Exists)
                return false;
            string outPdf = Path.Combine(folder, outFilename);
            List<FileInfo> fileList = new List<FileInfo>();
            fileList.AddRange(di.GetFiles("*.jpg"));
            fileList.AddRange(di.GetFiles("*.tif"));
            fileList.AddRange(di.GetFiles("*.bmp"));
            fileList.AddRange(di.GetFiles("*.png"));
            var files = from file in fileList orderby file.CreationTime select file.FullName;
            bool fnOk = videoInput.JpegToPdf(files.ToArray(), outPdf);
            if (!fnOk)
            {
                return false;
            }
            // On success the photo list and selection state are reset before the source images are
            // removed.
            PhotoList.Clear();
            RefreshPhotoCount();
            IsPhotoMultiSelection = false;
            SelectedTab = 0;
            // Deletion errors are ignored; since the try wraps the whole loop, the first failure
            // leaves any later files in place. The PDF itself is outside the four collected
            // patterns and is kept.
            try
            {
                foreach(FileInfo fi in fileList)
                    fi.Delete();
            }
            catch
            {
            }
            return true;
        }
        public void CommitUndistort()
        {
            videoInput.SetDeviceUndistortTrapezoid(udLambda, udIncrease);
        }
        public void CommitCleanFinger()
        {
            videoInput.SetCleanFingerSettings(cFingerBlue, cFingerRed, cFingerRange, cFingerDistance);
        }
        /// <summary>
        /// Filled by InitializeWebService and stays null until a configuration file is loaded.
        /// </summary>
        public List<WsOptionInfo> WsOptions { get; set; }
        public int WsSelectedIndex
        {
            get { return wsSelectedIndex; }
            set
            {
                wsSelectedIndex = value;
                OnPropertyChanged("WsSelectedIndex");
            }
        }
        public WsOptionInfo WsSelectedOption
        {
            // Null when no options are loaded or the index is negative; otherwise the index is
            // used without an upper-bound check.
            get { return (WsOptions == null || wsSelectedIndex < 0) ? null : WsOptions[wsSelectedIndex]; }
        }
        /// <summary>
        /// Loads the web service settings from the file under pathMain, falling back to
        /// startupPath; with neither present it returns with no message. A missing Uri, Method or
        /// Options element or id attribute throws, and the exception text is shown.
        /// </summary>
        public void InitializeWebService()
        {
            string path = Path.Combine(pathMain, webApiPath);
            if (!File.Exists(path))
                path = Path.Combine(startupPath, webApiPath);
            if (!File.Exists(path))
                return;
            try
            {
                var xml = System.Xml.Linq.XElement.Load(path);
                webServiceUri = xml.Element("Uri").Value;
                webServiceMethod = xml.Element("Method").Value;
                System.Xml.Linq.XElement options = xml.Element("Options");
                WsOptions = new List<WsOptionInfo>();
                foreach (var op in options.Elements())
                {
                    WsOptions.Add(new WsOptionInfo(op.Value, op.Attribute("id").Value));
                }
                // The first option is preselected only when the file listed at least one.
                if (WsOptions.Count > 0)
                    WsSelectedIndex = 0;
                OnPropertyChanged("WsOptions");
            }
            catch (Exception ex)
            {
                winTip.ShowMessage(ex.Message);
            }
        }
        /// <summary>
        /// Set by InitializeVideoInput; members that call into it rely on that having happened
        /// first.
        /// </summary>
        public VideoInput videoInput { get; set; }
        public int JpgLevel
        {
            get { return jpgLevel; }
            set
            {
                jpgLevel = value;
                // The 0 to 100 UI level is scaled to a fraction for the device; for example, 85
                // becomes 0.85.
                videoInput.JpegQuality = jpgLevel / 100.0f;
                OnPropertyChanged("JpgLevel");
            }
        }
        public List<DeviceInfo> DeviceList { get; private set; }
        public int SelectedDeviceIndex
        {
            get { return selectedDeviceIndex; }
            set
            {
                // When a device is open, its properties are saved, the parameters are reset and it
                // is closed before the new value is checked. An out-of-range value therefore
                // leaves the old index stored but no device open.
                if (selectedDeviceIndex >= 0)
                {
                    SavePropertices();
                    ResetParameter();
                    videoInput.CloseDevice();
                }
                // A negative value passes this check and deselects, so SelectedDeviceInfo becomes
                // null and no device is opened.
                if (DeviceList == null || value >= DeviceList.Count)
                    return;
                selectedDeviceIndex = value;
                // DeviceInfo.Index is the device's position in the unfiltered list from
                // videoInput, which can differ from its position in DeviceList.
                if (SelectedDeviceInfo != null)
                    OpenDevice(SelectedDeviceInfo.Index);
                OnPropertyChanged("SelectedDeviceIndex");
                OnPropertyChanged("SelectedDeviceInfo");
            }
        }
        public bool HasDevice { get { return (DeviceList != null && DeviceList.Count > 0); } }
        public DeviceInfo SelectedDeviceInfo
        {
            // A negative index means nothing is selected; otherwise the index is used directly
            // into DeviceList.
            get { return (selectedDeviceIndex < 0) ? null : DeviceList[selectedDeviceIndex]; }
            set
            {
                if (DeviceList == null)
                    return;
                // IndexOf returns -1 for a device not in the list, which deselects through the
                // SelectedDeviceIndex setter.
                SelectedDeviceIndex = DeviceList.IndexOf(value);
            }
        }
        public bool IsBackRemovalChecked
        {
            get { return isBackRemovalChecked; }
            set
            {
                // Both background-removal switches are sent to the device immediately.
                isBackRemovalChecked = value;
                videoInput.SetDeviceBackground(value);
                OnPropertyChanged("IsBackRemovalChecked");
            }
        }
        public bool IsNewBackRemovalChecked
        {
            get { return isNewBackRemovalChecked; }
            set
            {
                isNewBackRemovalChecked = value;
                videoInput.SetDeviceCleanBackground(value);
                OnPropertyChanged("IsNewBackRemovalChecked");
            }
        }
        public bool IsCamOpened
        {
            get { return isCamOpened; }
            set
            {
                isCamOpened = value;
                OnPropertyChanged("IsCamOpened");
            }
        }
        /// <summary>
        /// Must run before any member that uses videoInput; it also replaces the staged enhance and
        /// balance groups with fresh instances.
        /// </summary>
        public void InitializeVideoInput(IntPtr handle)
        {
            videoInput = new VideoInput();
            enhance = new EnhanceParameter();
            balance = new WhiteBalance();
            videoInput.CreateInput(handle);
        }
        /// <summary>
        /// Opens the device on a BackgroundWorker so the UI stays responsive. IsOpening is true
        /// until the completion handler runs, and IsCamOpened turns true only if the open
        /// succeeded.
        /// </summary>
        public void OpenDevice(int index)
        {
            IsOpening = true;
            IsCamOpened = false;
            BackgroundWorker deviceWorker = new BackgroundWorker();
            deviceWorker.DoWork += (sender, e) =>
            {
                bool result = videoInput.OpenDevice(index);
                if (result)
                {
                    bool finish = false;
                    // Invoke blocks until the delegate has run on the UI thread, so capabilities,
                    // saved properties, parameters and the resolution list are all applied before
                    // playback starts.
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        IsDAECEnabled = videoInput.IsDAECSupport;
                        IsAECEnabled = videoInput.IsAECSupport;
                        IsHDREnabled = videoInput.IsHDRSupport;
                        LoadPropertices(videoInput.DeviceType);
                        SetParameter();
                        CreateResolutionList();
                        finish = true;
                    }));
                    while (!finish)
                        Thread.Sleep(250);
                    videoInput.StartPlayDevice();
                    IsSimCard = false;
                    IsLEDControl = false;
                    IsLEDControl2 = false;
                    idxCallback = 0;
                    // The loop keeps registering frameCallback until idxCallback reaches 6, and it
                    // exits only when idxCallback is advanced outside this loop body. The LED GPIO
                    // call then decides whether IsLEDControl is shown.
                    if (videoInput.DeviceType.Equals("1a3c8401"))
                    {
                        while (idxCallback < 6)
                        {
                            videoInput.SetFrameCallback(frameCallback);
                        }

                        if (idxCallback >= 5)
                        {
                            if (videoInput.SetDeviceSensorGPIOLight(isLedIndex))
                            {
                                idxCallback = 0;
                                IsLEDControl = true;
                            }
                            else
                            {
                                idxCallback = 0;
                                IsLEDControl = false;
                            }
                        }
                    }
                    if (videoInput.DeviceType.Equals("1a3c8002") || videoInput.DeviceType.Equals("1a3c8003"))
                    {
                        IsLEDControl2 = true;
                    }
                    // For these device types, auto grab is hidden and delete-all is unchecked. The
                    // exposure flag is set to exactly IsExpChecked, which the setter turns into
                    // plain AEC/AGC. DAEC and AEC are also marked supported, replacing the values
                    // read earlier.
                    if (videoInput.DeviceType.Equals("1a3c8000") || videoInput.DeviceType.Equals("1a3c8001") ||
                        videoInput.DeviceType.Equals("1a3c5648") || videoInput.DeviceType.Equals("1a3c5649") ||
                        videoInput.DeviceType.Equals("1a3c4400") || videoInput.DeviceType.Equals("1a3c4800") ||
                        videoInput.DeviceType.Equals("1a3c4448") || videoInput.DeviceType.Equals("1a3c4449"))
                    {
                        IsAutoGrabVisibility = false;
                        ExpAutoFlag = (int)ExpFlag.IsExpChecked;
                        IsDAECEnabled = true;
                        IsDeleteAllFileCheck = false;
                        IsAECEnabled = true;
                    }

                    // For these two types the white balance captured by ResetParameter when the
                    // previous device closed is re-applied through the Balance setter.
                    if (videoInput.DeviceType.Equals("1a3c1007") || videoInput.DeviceType.Equals("1a3c1025"))
                    {
                        Balance = balanceTemp;
                    }
                    // These notifications are raised from the worker thread after the
                    // device-specific flags are set.
                    OnPropertyChanged("IsWhiteBalance");
                    OnPropertyChanged("IsLEDControl");
                    OnPropertyChanged("IsLEDControl2");
                }
                e.Result = result;
            };
            deviceWorker.RunWorkerCompleted += (sender, e) =>
            {
                // The completion handler publishes the open result. InvalidateRequerySuggested
                // makes WPF re-check command CanExecute, since changes to IsOpening and
                // IsCamOpened are not seen by CommandManager otherwise.
                if ((bool)e.Result)
                    IsCamOpened = true;
                IsOpening = false;
                CommandManager.InvalidateRequerySuggested();
            };
            deviceWorker.RunWorkerAsync();
        }
        public void CreateDeviceList()
        {
            // Set on the field, not the property, so rebuilding the list does not save, reset or
            // close the device that was open.
            selectedDeviceIndex = -1;
            DeviceList = new List<DeviceInfo>();
            string[] list = videoInput.GetDeviceList();
            for (int i = 0; i < list.Length; i++)
            {
                DeviceInfo newDevice = new DeviceInfo(list[i], i);
                if (deviceFilter != null)
                {
                    // When isDeviceFilterPass is true, only VidPid values in deviceFilter are
                    // kept; when false, those values are excluded. With no filter, every device is
                    // listed.
                    if (deviceFilter.Contains(newDevice.VidPid) == isDeviceFilterPass)
                    {
                        DeviceList.Add(newDevice);
                    }
                }
                else
                    DeviceList.Add(newDevice);
            }
            OnPropertyChanged("DeviceList");
            OnPropertyChanged("HasDevice");
        }
        /// <summary>
        /// Runs from SelectedDeviceIndex before a device closes. Most resets go through property
        /// setters, so they are also sent to the device.
        /// </summary>
        public void ResetParameter()
        {
            Rotate = 0;
            ColorMode = 0;
            IsColorPreview = false;

            DeskewMethod = 0;
            IsAutoGrabChecked = false;
            IsDeskewChecked = false;
            
            IsFillHold = false;
            IsThread = false;
            IsFillBorder = false;
            BarcodeScanMethod = 0;
            IsVisionMax = true;
            // The device's current enhance and, for the two listed types, white balance are saved
            // into temp fields before the device closes. OpenDevice restores the balance for the
            // same types.
            enhanceTemp = videoInput.GetDeviceEnhance();
            if (videoInput.DeviceType.Equals("1a3c1007") || videoInput.DeviceType.Equals("1a3c1025"))
            {
                balanceTemp = videoInput.GetDeviceWhiteBalance();
            }
            videoInput.WatermarkEnable = false;
            IsHDRChecked = false;
            IsRecorded = false;

            // Cleared after the reset; SavePropertices has already run before this in the
            // SelectedDeviceIndex setter.
            devicePropertices.Clear();

            if (IsFunA3VisionEnabled)
            {
                VisionSize = 0;
            }
            if (IsBarcodeRealtime)
                IsBarcodeRealtime = false;
        }
    }
}
