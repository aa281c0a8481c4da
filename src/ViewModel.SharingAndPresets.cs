/*
 * Handles the view model's sharing and preset features. It sends the selected photo files over
 * FTP, by mail or to a messaging client, compares two selected photos with one of two face-match
 * engines, and loads or saves named setting presets. Every share and face action reads
 * SelectedPhotoFiles. When the selection is unusable, it shows a message picked by Lang (0, 1 or
 * 2) through winTip. Preset loading rebuilds ConfigParameter from hard-coded defaults, version
 * overrides and two INI layers, then passes the properties file to LoadNewPropertices. Saving
 * writes the config, then snapshots the live device controls into DicPropertices under an INI
 * section named after the device type. Both preset paths resolve to pathMain/dataName/<preset
 * name>/.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Microsoft.Win32;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Interop;
using BitMiracle.LibTiff.Classic;
using DaltaTix.VideoControl;
using Point = System.Drawing.Point;
using Size = System.Drawing.Size;

namespace DaltaTix
{
    /// <summary>
	/// ViewModel 處理相關資訊語功能
	/// </summary>
	public partial class ViewModel : ViewModelBase
	{
        #region Private Method

        /// <summary>
        /// For the device type strings listed below, and for one more type when version is 1,
        /// pushes a fixed X/Y format scale into the primary videoInput. It then rebuilds
        /// Resolution2ndList from the second input's format names and syncs the selected index to
        /// videoInput2nd.Resolution. Other device types leave the scale untouched.
        /// </summary>
        private void Create2ndResolutionList()
        {
            //Reset Scale
            float scaleX, scaleY;
            if (videoInput.DeviceType.Equals("1a3c8000") || videoInput.DeviceType.Equals("1a3c4400") || videoInput.DeviceType.Equals("1a3c4800"))
            {
                //Set Scale
                scaleX = 1.14644610f; 
                scaleY = 1.14624180f; 
                videoInput.SetDeviceFormatScale(scaleX, scaleY);
            }
            // Same scale as above, but this device type gets it only when version equals 1. When
            // both conditions are false, SetDeviceFormatScale is not called at all.
            if ((videoInput.DeviceType.Equals("1a3c1024") && version == 1))
            {
                //Set Scale
                scaleX = 1.14644610f;
                scaleY = 1.14624180f;
                videoInput.SetDeviceFormatScale(scaleX, scaleY);
            }

            // Replaces the whole list with a new one rather than editing the existing list in
            // place.
            string[] list = videoInput2nd.GetDeviceFormatName();
            Resolution2ndList = list.ToList();

            // Writes the backing field and raises the change notice by hand, so the
            // Selected2ndResolutionIndex setter is bypassed while the bound view still refreshes.
            selected2ndResolutionIndex = videoInput2nd.Resolution;
            OnPropertyChanged("Selected2ndResolutionIndex");
        }

        #endregion Private Method

        #region FTP and Mail

        /// <summary>
        /// Bindable FTP account name. Every set raises PropertyChanged, even when the value is
        /// unchanged. LoadNewConfig seeds the FTP_Account default from the backing field.
        /// </summary>
        public string IsAccount
        {
            get { return isAccount; }
            set
            {
                isAccount = value;
                OnPropertyChanged("IsAccount");
            }
        }
        //ftp host name
        public string IsFtpHost
        {
            get { return isFtpHost; }
            set
            {
                isFtpHost = value;
                OnPropertyChanged("IsFtpHost");
            }
        }
        //ftp ip
        public string IsFtpIp
        {
            get { return isFtpIp; }
            set
            {
                isFtpIp = value;
                OnPropertyChanged("IsFtpIp");
            }
        }
        /// <summary>
        /// Sends an FTP make-directory request for the ftpHost URL itself, then uploads every
        /// selected photo into it through UploadFTP and returns that result. A WebException from
        /// the server or network, or a malformed URL, shows a warning box and returns false.
        /// </summary>
        public bool MakeDirectoryAndUpload(string ftpHost, string account, string password)
        {
            try
            {
                //Get the object used to communicate with the server.
                FtpWebRequest request = (FtpWebRequest)WebRequest.Create(ftpHost);
                request.Method = WebRequestMethods.Ftp.MakeDirectory;
                request.Credentials = new NetworkCredential(account, password);
                // Passive, binary mode, one connection per request; UploadFTP uses the same
                // settings for each upload.
                request.UsePassive = true; request.UseBinary = true; request.KeepAlive = false;
                // The response body is not used; getting it is what sends the command, and closing
                // it frees the connection before the upload begins.
                FtpWebResponse response = (FtpWebResponse)request.GetResponse();
                response.Close();
                // Control goes back into UploadFTP, which re-checks the selection and sends every
                // file again starting from the first one.
                return UploadFTP(ftpHost, account, password);
            }
            catch (WebException exception)
            {
                MessageBox.Show(exception.Message, "警告", MessageBoxButton.OK, MessageBoxImage.Warning);
                return false;
            }
            catch (UriFormatException ex)
            {
                MessageBox.Show(ex.Message, "警告", MessageBoxButton.OK, MessageBoxImage.Warning);
                return false;
            }
        }
        /// <summary>
        /// Uploads each path in SelectedPhotoFiles to ftpHost + "/" + file name with the given
        /// credentials, and returns true once the server has answered for every file. A null or
        /// empty selection shows the language-specific error and returns false without any network
        /// call. A WebException on any file hands off to MakeDirectoryAndUpload, which creates the
        /// target directory, starts the whole upload again and supplies the returned bool.
        /// </summary>
        public bool UploadFTP(string ftpHost, string ftpAccount, string ftpPassword)
        {
            #region 先判断是否已选取照片
            // Lang is tested with three separate ifs, so a value other than 0, 1 or 2 shows no
            // message but the method still returns false.
            if (SelectedPhotoFiles == null || SelectedPhotoFiles.Length <= 0)
            {
                if(Lang == 0)
                {
                    winTip.ShowMessage(msgError0);
                }
                if (Lang == 1)
                {
                    winTip.ShowMessage(msgError1);
                }
                if (Lang == 2)
                {
                    winTip.ShowMessage(msgError2);
                }
                return false;
            }
            #endregion
            try
            {
                foreach (string localFullName in SelectedPhotoFiles)
                {
                    string fileName = Path.GetFileName(localFullName);

                    //Get the object used to communicate with the server.
                    FtpWebRequest request = (FtpWebRequest)WebRequest.Create(ftpHost + "/" + fileName);
                    request.Method = WebRequestMethods.Ftp.UploadFile;
                    request.Credentials = new NetworkCredential(ftpAccount, ftpPassword);
                    request.UsePassive = true; request.UseBinary = true; request.KeepAlive = false;

                    // The whole file is read into one byte array sized from fs.Length before the
                    // request stream is opened, so memory use grows with the largest selected
                    // file.
                    using (FileStream fs = File.OpenRead(localFullName))
                    {
                        byte[] buffer = new byte[fs.Length];
                        fs.Read(buffer, 0, buffer.Length);
                        using (Stream stream = request.GetRequestStream())
                        {
                            int iCount = 0;
                            // Writes in blocks of at most 2048 bytes. Example, a 5000-byte file:
                            // blocks of 2048 and 2048, then the size shrinks to 5000 − 4096 = 904,
                            // iCount reaches 5000 and the loop ends. A 0-byte file gives a block
                            // size of 0 and the loop body never runs.
                            int iReserveSize = (buffer.Length > 2048) ? 2048 : buffer.Length;
                            //循環上傳
                            while (iCount < buffer.Length)
                            {
                                stream.Write(buffer, iCount, iReserveSize);
                                iCount += iReserveSize;
                                iReserveSize = (buffer.Length - iCount) < iReserveSize ? buffer.Length - iCount : iReserveSize;

                            }
                        }
                    }
                    // Getting the response after the request stream is closed completes the
                    // transfer for this file. A server error here surfaces as a WebException and
                    // sends control to the catch below.
                    FtpWebResponse response = (FtpWebResponse)request.GetResponse();
                    response.Close();
                }
                return true;
            }
            catch (WebException)
            {
                // Any failure, even on a later file, is treated as a missing remote directory.
                // MakeDirectoryAndUpload tries to create it and then repeats the full upload, so
                // files sent before the failure are sent again.
                return MakeDirectoryAndUpload(ftpHost, ftpAccount, ftpPassword); //true or false
            }
            catch (UriFormatException ex)
            {
                // A malformed ftpHost or file URL is reported directly and never retried.
                MessageBox.Show(ex.Message, "警告", MessageBoxButton.OK, MessageBoxImage.Warning);
                return false;
            }
        }
        /// <summary>
        /// Attaches every selected photo that still exists on disk to a MailAPI message and opens
        /// its send dialog through SendMailPopup. Paths that no longer exist are skipped without
        /// notice, so the popup can open with fewer attachments or none. A null or empty selection
        /// shows the language-specific error and opens nothing.
        /// </summary>
        public void SendMail()
        {
            // The MailAPI object is created before the selection check and serves only this one
            // send.
            MailAPI mailApi = new MailAPI();

            #region 先判断是否已选取照片
            if (SelectedPhotoFiles == null || SelectedPhotoFiles.Length <= 0)
            {
                if (Lang == 0)
                {
                    winTip.ShowMessage(msgError0);
                }
                if (Lang == 1)
                {
                    winTip.ShowMessage(msgError1);
                }
                if (Lang == 2)
                {
                    winTip.ShowMessage(msgError2);
                }
                return;
            }
            #endregion

            try
            {
                foreach (string fileTemp in SelectedPhotoFiles)
                {
                    if (File.Exists(fileTemp))
                    {
                        mailApi.AddAttachment(fileTemp);
                    }
                }

                mailApi.SendMailPopup("", "");
            }
            catch (WebException exception)
            {
                MessageBox.Show(exception.Message, "警告", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            catch (UriFormatException ex)
            {
                MessageBox.Show(ex.Message, "警告", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }
        /// <summary>
        /// Joins the selected paths with single spaces and starts the executable found in the
        /// registry with a /sendto argument. The install path comes from HKLM: the Wow6432Node
        /// branch on 64-bit Windows, the plain SOFTWARE branch otherwise, then the Phone subkey's
        /// SkypePath value. A missing key, or any exception from the lookup or the process start,
        /// shows the language-specific msgSkype message.
        /// </summary>
        public void SendToSkype()
        {
            #region 先判断是否已选取照片
            if (SelectedPhotoFiles == null || SelectedPhotoFiles.Length <= 0)
            {
                if (Lang == 0)
                {
                    winTip.ShowMessage(msgError0);
                }
                if (Lang == 1)
                {
                    winTip.ShowMessage(msgError1);
                }
                if (Lang == 2)
                {
                    winTip.ShowMessage(msgError2);
                }
                return;
            }
            #endregion

            string strSkypeAttachments = string.Empty;
            int count = 0;
            // Builds a space-separated list: for a.jpg and b.jpg the result is "a.jpg b.jpg". The
            // count test keeps a leading space off the first entry.
            foreach (string strFileTemp in SelectedPhotoFiles)
            {
                if (count == 0)
                {
                    strSkypeAttachments = strFileTemp;
                }
                else
                {
                    strSkypeAttachments = strSkypeAttachments + " " + strFileTemp;
                }
                count++;
            }

            try
            {
                string skypeFilePath = string.Empty;

                // Is64BitOperatingSystem checks the OS, not this process, so 64-bit Windows always
                // takes the Wow6432Node branch whatever the bitness of the app itself.
                if (Environment.Is64BitOperatingSystem)
                {
                    RegistryKey skypeKey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\\\Wow6432Node\\\\Skype");
                    if (skypeKey != null)
                    {
                        // OpenSubKey returns null when Phone is absent; GetValue on null then
                        // throws, and the outer catch shows the same message as a missing key.
                        skypeKey = skypeKey.OpenSubKey("Phone");
                        skypeFilePath = (string)skypeKey.GetValue("SkypePath");
                        // With this format the argument becomes "/sendto: " followed by the joined
                        // paths, for example "/sendto: a.jpg b.jpg".
                        System.Diagnostics.Process.Start(skypeFilePath, string.Format("/sendto:{0}{1}", " ", strSkypeAttachments));
                    }
                    else
                    {
                        if (Lang == 0)
                        {
                            winTip.ShowMessage(msgSkype0);
                        }
                        if (Lang == 1)
                        {
                            winTip.ShowMessage(msgSkype1);
                        }
                        if (Lang == 2)
                        {
                            winTip.ShowMessage(msgSkype2);
                        }
                    }
                }
                else
                {
                    RegistryKey skypeKey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\\\Skype");
                    if (skypeKey != null)
                    {
                        skypeKey = skypeKey.OpenSubKey("Phone");
                        skypeFilePath = (string)skypeKey.GetValue("SkypePath");
                        System.Diagnostics.Process.Start(skypeFilePath, string.Format("/sendto:{0}{1}", " ", strSkypeAttachments));
                    }
                    else
                    {
                        if (Lang == 0)
                        {
                            winTip.ShowMessage(msgSkype0);
                        }
                        if (Lang == 1)
                        {
                            winTip.ShowMessage(msgSkype1);
                        }
                        if (Lang == 2)
                        {
                            winTip.ShowMessage(msgSkype2);
                        }
                    }
                }
            }
            catch
            {
                // Every failure in lookup or process start lands here, so the user sees the same
                // message whether the program is missing or failed to start.
                if (Lang == 0)
                {
                    winTip.ShowMessage(msgSkype0);
                }
                if (Lang == 1)
                {
                    winTip.ShowMessage(msgSkype1);
                }
                if (Lang == 2)
                {
                    winTip.ShowMessage(msgSkype2);
                }
            }
            
        }


        #endregion FTP and Mail

        #region Face Motion

        /// <summary>
        /// Compares exactly two selected photos through a CloudEye client aimed at the
        /// CloudEyeServer config value and shows the result in the current language. A non-zero
        /// return code is shown as the text cloudEye.ErrorCode gives for it. A zero code reports
        /// success when the similarity is at least 0.85. Network and URL exceptions go to a warning
        /// box; other exceptions are not caught here.
        /// </summary>
        public void CloudEyeRecognition()
        {
            // ConfigParameter must already hold CloudEyeServer, which LoadNewConfig seeds. The
            // client is built before the selection is checked, even when the method then returns
            // early.
            CloudEye cloudEye = new CloudEye(ConfigParameter["CloudEyeServer"]);

            string[] _selectedPhotos = SelectedPhotoFiles;

            // Anything other than exactly two files, such as one or three, is rejected with the
            // faceSelectFileError message.
            if (_selectedPhotos == null || _selectedPhotos.Length != 2)
            {
                if (Lang == 0)
                {
                    winTip.ShowMessage(faceSelectFileError0);
                }
                if (Lang == 1)
                {
                    winTip.ShowMessage(faceSelectFileError1);
                }
                if (Lang == 2)
                {
                    winTip.ShowMessage(faceSelectFileError2);
                }
                return;
            }

            float fSimilarity = 0;
            try
            {
                int compare = cloudEye.CompareFile(_selectedPhotos[0], _selectedPhotos[1], out fSimilarity);

                if (compare != 0)
                {
                    string strErrorCode = cloudEye.ErrorCode(compare);
                    winTip.ShowMessage(strErrorCode);
                }
                else
                {
                    // The percentage is truncated, not rounded: a similarity of 0.8499 shows 84%
                    // and fails, while 0.873 shows 87% and passes the 0.85 threshold.
                    int intSimilarity = (int)(fSimilarity * 100);
                    string strTemp;
                    if(Lang == 0)
                    {
                        if (fSimilarity >= 0.85f)
                        {
                            strTemp = string.Format("Identification Successful, Similarity {0}%", intSimilarity);
                        }
                        else
                        {
                            strTemp = string.Format("Identification failed, Similarity {0}%", intSimilarity);
                        }
                        winTip.ShowMessage(strTemp);
                    }
                    if(Lang == 1)
                    {
                        if (fSimilarity >= 0.85f)
                        {
                            strTemp = string.Format("辨識成功，相似度為 {0}%", intSimilarity);
                        }
                        else
                        {
                            strTemp = string.Format("辨識失敗, 相似度為 {0}%", intSimilarity);
                        }
                        winTip.ShowMessage(strTemp);
                    }
                    if (Lang == 2)
                    {
                        if (fSimilarity >= 0.85f)
                        {
                            strTemp = string.Format("辨识成功, 相似度为 {0}%", intSimilarity);
                        }
                        else
                        {
                            strTemp = string.Format("辨识失败, 相似度为 {0}%", intSimilarity);
                        }
                        winTip.ShowMessage(strTemp);
                    }
                }
            }
            catch (WebException exception)
            {
                MessageBox.Show(exception.Message, "警告", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            catch (UriFormatException ex)
            {
                MessageBox.Show(ex.Message, "警告", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// Same two-photo comparison as CloudEyeRecognition, but with the ZXFace engine and a lower
        /// pass mark of 0.50. Any result code other than ZX_ERR_SUCCESS, and any exception at all,
        /// shows one generic identification error instead of a code-specific text.
        /// </summary>
        public void ZXFaceRecognition()
        {
            // zxNum acts as a created-once flag: the first call builds zxFace and bumps the
            // counter, and later calls reuse that instance while zxNum stays non-zero.
            if (zxNum == 0)
            {
                zxFace = new ZXFace();
                zxNum++;
            }

            string[] _selectedPhotos = SelectedPhotoFiles;

            if (_selectedPhotos == null || _selectedPhotos.Length != 2)
            {
                if (Lang == 0)
                {
                    winTip.ShowMessage(faceSelectFileError0);
                }
                if (Lang == 1)
                {
                    winTip.ShowMessage(faceSelectFileError1);
                }
                if (Lang == 2)
                {
                    winTip.ShowMessage(faceSelectFileError2);
                }
                return;
            }

            float fSimilarity = 0;
            try
            {
                int compare = zxFace.CompareFile(_selectedPhotos[0], _selectedPhotos[1], out fSimilarity);
                if (compare != ZXFace.ZX_ERR_SUCCESS)
                {
                    if (Lang == 0)
                    {
                        winTip.ShowMessage("Identification error");
                    }
                    if (Lang == 1)
                    {
                        winTip.ShowMessage("辨識錯誤");
                    }
                    if (Lang == 2)
                    {
                        winTip.ShowMessage("辨识错误");
                    }
                }
                else
                {
                    // Example: 0.50 gives 50% and passes, while 0.499 gives 49% and fails; the int
                    // cast truncates the percentage.
                    int intSimilarity = (int)(fSimilarity * 100);
                    string strTemp;
                    if(Lang == 0)
                    {
                        if (fSimilarity >= 0.50f)
                        {
                            strTemp = string.Format("Identification Successful, Similarity {0}%", intSimilarity);
                        }
                        else
                        {
                            strTemp = string.Format("Identification failed, Similarity {0}%", intSimilarity);
                        }
                        winTip.ShowMessage(strTemp);
                    }
                    if(Lang == 1)
                    {
                        if (fSimilarity >= 0.50f)
                        {
                            strTemp = string.Format("辨識成功，相似度為 {0}%", intSimilarity);
                        }
                        else
                        {
                            strTemp = string.Format("辨識失敗, 相似度為 {0}%", intSimilarity);
                        }
                        winTip.ShowMessage(strTemp);
                    }
                    if (Lang == 2)
                    {
                        if (fSimilarity >= 0.50f)
                        {
                            strTemp = string.Format("辨识成功, 相似度为 {0}%", intSimilarity);
                        }
                        else
                        {
                            strTemp = string.Format("辨识失败, 相似度为 {0}%", intSimilarity);
                        }
                        winTip.ShowMessage(strTemp);
                    }

                }
            }
            catch
            {
                if (Lang == 0)
                {
                    winTip.ShowMessage("Identification error");
                }
                if (Lang == 1)
                {
                    winTip.ShowMessage("辨識錯誤");
                }
                if (Lang == 2)
                {
                    winTip.ShowMessage("辨识错误");
                }
            }
        }

        #endregion Face Motion

        #region Load Setting Data
        /// <summary>
        /// Loads the preset stored in pathMain/dataName/fileName. The ConfigName file feeds
        /// LoadNewConfig under section "Main", then the PropName file feeds LoadNewPropertices
        /// under a section named by the current device type. Returns false, with no message, if
        /// either step throws.
        /// </summary>
        public bool LoadNewParameter(string fileName)
        {
            try
            {
                string folder = Path.Combine(pathMain, dataName);
                folder = Path.Combine(folder, fileName);
                string configFile = Path.Combine(folder, ConfigName);
                string propertiesFile = Path.Combine(folder, PropName);

                // If the property load below throws, this new config is already in place and the
                // method still returns false.
                LoadNewConfig("Main", configFile);

                LoadNewPropertices(videoInput.DeviceType, propertiesFile);

                return true;
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Rebuilds ConfigParameter and DefaultEnhance from scratch in four layers: hard-coded
        /// defaults (some copied from current fields), overrides for particular version numbers,
        /// the section named by section from defaultINI, and finally the "Main" section of path.
        /// The binary and enhance fields are parsed back after the third layer. They therefore
        /// reflect the defaults plus defaultINI, but not values that only the file at path
        /// supplies.
        /// </summary>
        public void LoadNewConfig(string section, string path)
        {
            #region
            // A fresh EnhanceParameter is created on every call, so enhance values set earlier are
            // dropped before the INI layers are read.
            DefaultEnhance = new VideoControl.EnhanceParameter();
            DefaultEnhance.enhance = true;
            DefaultEnhance.hue = 0;
            DefaultEnhance.saturate = 10;
            DefaultEnhance.gain = 10;
            DefaultEnhance.contrast = 1.0f;
            DefaultEnhance.gamma = 1.0f;
            DefaultEnhance.sharp = 0;
            DefaultEnhance.sharpScale = 1.0f;
            DefaultEnhance.smooth = 0;
            DefaultEnhance.smoothSigma = 0.0f;
            DefaultEnhance.vignetting = 0.0f;

            // A new dictionary replaces the old one. Each key is added once here; adding a key
            // that already exists would throw ArgumentException and stop the load.
            ConfigParameter = new Dictionary<string, string>();
            // Several defaults copy current view-model state (folder, codec, language, FTP fields
            // and others), so the result depends on what was loaded or chosen before this call.
            ConfigParameter.Add("SaveFolder", DefaultFolder); // Save Folder
            ConfigParameter.Add("SaveFilename", "P"); // Save File Name
            ConfigParameter.Add("SaveFormatIndex", "0");
            ConfigParameter.Add("SaveFormat", ".jpg"); // Format
            ConfigParameter.Add("BarcodeEnable", "0");
            ConfigParameter.Add("BarcodeEncoding", barcodeEncoding.ToString());
            ConfigParameter.Add("ColorMode", "0");
            ConfigParameter.Add("ColorPreview", "0");
            ConfigParameter.Add("CodecIndex", selectedCodecIndex.ToString());
            ConfigParameter.Add("CleanFinger", "0");
            ConfigParameter.Add("CFingerRed", cFingerRed.ToString());
            ConfigParameter.Add("CFingerBlue", cFingerBlue.ToString());
            ConfigParameter.Add("CFingerRange", cFingerRange.ToString());
            // Floats are formatted with two decimals. The parse step below reads such strings back
            // through Convert with the current culture.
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
            ConfigParameter.Add("IdReaderChecked", IsIdReaderChecked ? "1" : "0");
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
            ConfigParameter.Add("HistoryExpand", "1");
            ConfigParameter.Add("UiExpandFlag", UiExpandedFlag.ToString());
            ConfigParameter.Add("VisionLevel", "0"); // Setting -> Advanced 0 : Basic 1 : Pro
            ConfigParameter.Add("ThreadModel", "1");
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

            ConfigParameter.Add("Rotate", "0");
            ConfigParameter.Add("DPI_X", "0");
            ConfigParameter.Add("DPI_Y", "0");

            ConfigParameter.Add("BI_CreanRate", defaultBinaryRate.ToString("0.00"));
            ConfigParameter.Add("BI_ThresholdLow", defaultBinaryLow.ToString());
            ConfigParameter.Add("BI_ThresholdHigh", defaultBinaryHigh.ToString());
            ConfigParameter.Add("BI_ShadowX", defaultBinaryX.ToString());
            ConfigParameter.Add("BI_ShadowY", defaultBinaryY.ToString());
            ConfigParameter.Add("EH_Enable", DefaultEnhance.enhance ? "1" : "0"); // Enable
            ConfigParameter.Add("EH_Hue", DefaultEnhance.hue.ToString()); // Hue
            ConfigParameter.Add("EH_Saturate", DefaultEnhance.saturate.ToString()); // Saturate
            ConfigParameter.Add("EH_Gain", DefaultEnhance.gain.ToString()); // Gain
            ConfigParameter.Add("EH_Contrast", string.Format("{0:0.00}", DefaultEnhance.contrast)); // Contrast
            ConfigParameter.Add("EH_Gamma", string.Format("{0:0.00}", DefaultEnhance.gamma)); // Gamma
            ConfigParameter.Add("EH_Sharp", DefaultEnhance.sharp.ToString()); // Sharp
            ConfigParameter.Add("EH_SharpScale", string.Format("{0:0.00}", DefaultEnhance.sharpScale)); // Sharp Scale
            ConfigParameter.Add("EH_Smooth", DefaultEnhance.smooth.ToString()); // Smooth
            ConfigParameter.Add("EH_SmoothSigma", string.Format("{0:0.00}", DefaultEnhance.smoothSigma)); // Smooth Sigma
            ConfigParameter.Add("EH_Vignetting", DefaultEnhance.vignetting.ToString()); // Vignetting
            // The FTP host, IP and account defaults come from the backing fields of IsFtpHost,
            // IsFtpIp and IsAccount. This dictionary holds no password key.
            ConfigParameter.Add("FTP_Host", isFtpHost); // FTP Host
            ConfigParameter.Add("FTP_IP", isFtpIp); // FTP IP
            ConfigParameter.Add("FTP_Account", isAccount); // FTP Account
            ConfigParameter.Add("LED_Index", isLedIndex.ToString());
            ConfigParameter.Add("LED_Index2", isLedIndex2.ToString());
            ConfigParameter.Add("EH_AutoWhiteBalance", balance.autoWhiteBalance ? "1" : "0");
            ConfigParameter.Add("EH_Red", balance.red.ToString());
            ConfigParameter.Add("EH_Blue", balance.blue.ToString());
            ConfigParameter.Add("EH_Green", balance.green.ToString());

            ConfigParameter.Add("SaveFileRule", isSaveFileRule.ToString());
            ConfigParameter.Add("SaveFile", saveFile ? "1" : "0");
            ConfigParameter.Add("SelectedMaskType", selectedMaskType.ToString());
            ConfigParameter.Add("DigitalScale", IsFovMea ? "1" : "0");

            ConfigParameter.Add("RGBFilter", IsRGBFilterChecked ? "1" : "0");
            ConfigParameter.Add("WRGBFilterColor", wRGBFilterColor.ToString());
            ConfigParameter.Add("WRGBFilterOpacity", wRGBFilterOpacity.ToString());
            ConfigParameter.Add("NewBackgroundRemoval", IsNewBackRemovalChecked ? "1" : "0");
            ConfigParameter.Add("NewBackgroundRemovalThreshold", string.Format("{0:0.00}", nThreshold));
            ConfigParameter.Add("NewBackgroundRemovalThreshold2", string.Format("{0:0.00}", nThresholdB));

            ConfigParameter.Add("DoScanBook", IsScanBookChecked ? "1" : "0");
            ConfigParameter.Add("ScanBookMethod", scanBookMethod.ToString());
            ConfigParameter.Add("ScanBookMethodLR", ScanBookMethodLR ? "1" : "0");
            ConfigParameter.Add("ScanBookMethodRL", ScanBookMethodRL ? "1" : "0");
            
            ConfigParameter.Add("DoHoughDeskew", IsHoughDeskewChecked ? "1" : "0");
            ConfigParameter.Add("HoughDeskewMethod", houghDeskewMethod.ToString());
            ConfigParameter.Add("HoughDeskewMethodBK", HoughDeskewMethodBK ? "1" : "0");
            ConfigParameter.Add("HoughDeskewMethodWh", HoughDeskewMethodWh ? "1" : "0");

            ConfigParameter.Add("OcrLanguage2", selectedLangIndex.ToString());
            // Default server for CloudEyeRecognition; an INI value under the same key replaces it.
            ConfigParameter.Add("CloudEyeServer", "203.0.113.10:7000");

            #endregion

            #region MyRegion
            // The indexer writes overwrite the defaults above, so these version values still lose
            // to anything the INI layers supply. Version 6 disables enhancement and changes
            // AG_IsBlackBoard, AG_CellLowG and GrabsIntervalSmart. Version 7 only disables
            // enhancement. Version 15 sets BarcodeEnable to 2, DeskewEnable to 1 and changes the
            // grab settings. Every other version keeps the defaults.
            switch (version)
            {
                case 6:
                    // The field is changed together with EH_Enable so the two agree even before
                    // the parse step below.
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
                case 15:
                    ConfigParameter["BarcodeEnable"] = "2";
                    ConfigParameter["DeskewEnable"] = "1";
                    ConfigParameter["GrabsIntervalSmart"] = "2";
                    ConfigParameter["GrabsMethod"] = "1";
                    break;
                default:
                    break;	
            }
            #endregion

            // Overlays the defaultINI values for the requested section on top of the defaults just
            // built.
            IniTool.LoadINI(section, ConfigParameter, defaultINI);

            // Each value is parsed only when non-empty, so an empty INI entry keeps the field's
            // earlier value. A non-numeric entry throws at its Convert call; the catch shows the
            // message and skips every parse after it, leaving those fields as they were.
            try
            {
                if (!string.IsNullOrEmpty(ConfigParameter["BI_CreanRate"]))
                    defaultBinaryRate = Convert.ToSingle(ConfigParameter["BI_CreanRate"]);
                // Convert.ToInt16 limits these values to −32768..32767; a larger number throws
                // OverflowException and ends the parse block.
                if (!string.IsNullOrEmpty(ConfigParameter["BI_ThresholdLow"]))
                    defaultBinaryLow = Convert.ToInt16(ConfigParameter["BI_ThresholdLow"]);
                if (!string.IsNullOrEmpty(ConfigParameter["BI_ThresholdHigh"]))
                    defaultBinaryHigh = Convert.ToInt16(ConfigParameter["BI_ThresholdHigh"]);
                if (!string.IsNullOrEmpty(ConfigParameter["BI_ShadowX"]))
                    defaultBinaryX = Convert.ToInt16(ConfigParameter["BI_ShadowX"]);
                if (!string.IsNullOrEmpty(ConfigParameter["BI_ShadowY"]))
                    defaultBinaryY = Convert.ToInt16(ConfigParameter["BI_ShadowY"]);

                // Only the exact string "1" enables enhancement; any other non-empty value, such
                // as "true", disables it.
                if (!string.IsNullOrEmpty(ConfigParameter["EH_Enable"]))
                    DefaultEnhance.enhance = ConfigParameter["EH_Enable"].Equals("1");
                if (!string.IsNullOrEmpty(ConfigParameter["EH_Hue"]))
                    DefaultEnhance.hue = Convert.ToInt16(ConfigParameter["EH_Hue"]);
                if (!string.IsNullOrEmpty(ConfigParameter["EH_Saturate"]))
                    DefaultEnhance.saturate = Convert.ToInt16(ConfigParameter["EH_Saturate"]);
                if (!string.IsNullOrEmpty(ConfigParameter["EH_Gain"]))
                    DefaultEnhance.gain = Convert.ToInt16(ConfigParameter["EH_Gain"]);
                if (!string.IsNullOrEmpty(ConfigParameter["EH_Contrast"]))
                    DefaultEnhance.contrast = Convert.ToSingle(ConfigParameter["EH_Contrast"]);
                if (!string.IsNullOrEmpty(ConfigParameter["EH_Gamma"]))
                    DefaultEnhance.gamma = Convert.ToSingle(ConfigParameter["EH_Gamma"]);
                if (!string.IsNullOrEmpty(ConfigParameter["EH_Sharp"]))
                    DefaultEnhance.sharp = Convert.ToInt16(ConfigParameter["EH_Sharp"]);
                if (!string.IsNullOrEmpty(ConfigParameter["EH_SharpScale"]))
                    DefaultEnhance.sharpScale = Convert.ToSingle(ConfigParameter["EH_SharpScale"]);
                if (!string.IsNullOrEmpty(ConfigParameter["EH_Smooth"]))
                    DefaultEnhance.smooth = Convert.ToInt16(ConfigParameter["EH_Smooth"]);
                if (!string.IsNullOrEmpty(ConfigParameter["EH_SmoothSigma"]))
                    DefaultEnhance.smoothSigma = Convert.ToSingle(ConfigParameter["EH_SmoothSigma"]);
                if (!string.IsNullOrEmpty(ConfigParameter["EH_Vignetting"]))
                    DefaultEnhance.vignetting = Convert.ToSingle(ConfigParameter["EH_Vignetting"]);
            }
            catch (Exception exception)
            {
                MessageBox.Show(exception.Message);
            }

            // The preset file is read last and always into section "Main", whatever the section
            // argument was, so its values win in ConfigParameter. The binary and enhance fields
            // parsed above are not refreshed from it.
            IniTool.LoadINI("Main", ConfigParameter, path);
        }
        #endregion Load Data

        #region Save Setting Data
        /// <summary>
        /// Writes the current settings as a preset under pathMain/dataName/fileName. SaveParameter
        /// runs first, then SaveConfig writes the "Main" section of the ConfigName file, then
        /// SaveNewPropertices writes device properties into the PropName file. Returns false
        /// silently if a step throws; files written by earlier steps stay on disk.
        /// </summary>
        public bool SaveNewParameter(string fileName)
        {
            try
            {
                string folder = Path.Combine(pathMain, dataName);
                folder = Path.Combine(folder, fileName);
                string configFile = Path.Combine(folder, ConfigName);
                string propertiesFile = Path.Combine(folder, PropName);

                // SaveParameter is called before SaveConfig, so whatever it updates is in place
                // when the config file is written.
                SaveParameter();
                SaveConfig("Main", configFile);

                SaveNewPropertices(propertiesFile);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Reads the live device state from videoInput into DicPropertices: control values with
        /// their auto flags, property values, the white-balance auto flag, exposure settings,
        /// resolution, optional HDR values, background removal, field of view and mirroring. It
        /// then writes the dictionary to the INI section named by the device type. Exceptions show
        /// a message box instead of propagating, so SaveNewParameter still returns true in that
        /// case.
        /// </summary>
        public void SaveNewPropertices(string path)
        {
            // When DeviceType is the string "0", nothing is read or written and no message is
            // shown.
            if (videoInput.DeviceType == "0")
                return;

            try
            {
                devicePropertices = videoInput.GetDevicePropertices();
                // Assumes hasControl, control and ctrlAuto are at least as long as keyCtrl; a
                // shorter array throws IndexOutOfRangeException, which the catch reports.
                for (int i = 0; i < keyCtrl.Length; i++)
                {
                    // A control the device lacks is stored as an empty string rather than removed,
                    // so its key stays in the INI with no value.
                    DicPropertices[keyCtrl[i]] = (devicePropertices.hasControl[i]) ? devicePropertices.control[i].ToString() : string.Empty;

                    switch (i)
                    {
                        // Indices 4, 5 and 6 also carry auto flags, saved under separate keys as
                        // "1" or "0", or empty when the control is absent. Example: hasControl[4]
                        // true and ctrlAuto[4] false give VC_ExposureAuto = "0".
                        case 4:
                            DicPropertices["VC_ExposureAuto"] = (devicePropertices.hasControl[i]) ? devicePropertices.ctrlAuto[i] ? "1" : "0" : string.Empty;
                            break;
                        case 5:
                            DicPropertices["VC_ApertureAuto"] = (devicePropertices.hasControl[i]) ? devicePropertices.ctrlAuto[i] ? "1" : "0" : string.Empty;
                            break;
                        case 6:
                            DicPropertices["VC_FocusAuto"] = (devicePropertices.hasControl[i]) ? devicePropertices.ctrlAuto[i] ? "1" : "0" : string.Empty;
                            break;
                        default:
                            break;
                    }
                }
                for (int i = 0; i < keyPropertices.Length; i++)
                {
                    DicPropertices[keyPropertices[i]] = (devicePropertices.hasPropertices[i]) ? devicePropertices.propertices[i].ToString() : string.Empty;

                    // Only property index 7 keeps an auto flag, under VP_WBAuto, with the same
                    // empty/"1"/"0" rule.
                    if (i == 7)
                    {
                        DicPropertices["VP_WBAuto"] = (devicePropertices.hasPropertices[i]) ? devicePropertices.propAuto[i] ? "1" : "0" : string.Empty;
                    }
                }
                DicPropertices["NI_CustomExposure"] = ExpAutoFlag.ToString();
                // The current exposure is read straight from the device at save time.
                DicPropertices["NI_ExposureValue"] = videoInput.GetDeviceExposure().ToString();
                DicPropertices["NI_ExpLow"] = NiExpLow.ToString();
                DicPropertices["NI_ExpHigh"] = NiExpHigh.ToString();

                // A negative selectedResolutionIndex stores an empty string; otherwise the index
                // must lie inside resolutionList.
                DicPropertices["Resolution"] = (selectedResolutionIndex >= 0) ? resolutionList[selectedResolutionIndex] : string.Empty;

                // HDR keys are written only when HDR is available. The dictionary is not cleared
                // first, so otherwise any HDR values already in DicPropertices are saved again
                // unchanged.
                if (IsHDREnabled)
                {
                    DicPropertices["HDR_Enabled"] = IsHDRChecked ? "1" : "0";
                    DicPropertices["HDR_CtrlIndex"] = HDR_CtrlIndex.ToString();
                    DicPropertices["HDR_Delay"] = string.Format("{0:0.00}", HDR_Delay);
                    DicPropertices["HDR_Value1"] = HDR_Value1.ToString();
                    DicPropertices["HDR_Value2"] = HDR_Value2.ToString();
                    DicPropertices["HDR_Value3"] = HDR_Value3.ToString();
                }
                DicPropertices["BackgroundRemoval"] = (isBackRemovalChecked) ? "1" : "0";

                // FOV keys are refreshed only while the camera is open; otherwise older values
                // carry over as with HDR. fovMaxX/fovMaxY are stored unless IsVisionMax is set and
                // DeviceZoomValue is exactly 1, in which case the current FovX/FovY are stored.
                if (IsCamOpened)
                {
                    if (!IsVisionMax || DeviceZoomValue != 1 )
                    {
                        DicPropertices["FOV_X"] = (fovMaxX).ToString("0.00");
                        DicPropertices["FOV_Y"] = (fovMaxY).ToString("0.00");
                    }
                    else
                    {
                        DicPropertices["FOV_X"] = FovX.ToString("0.00");
                        DicPropertices["FOV_Y"] = FovY.ToString("0.00");
                    }
                }

                DicPropertices["Mirror_Hor"] = (IsFlipX) ? "1" : "0";
                DicPropertices["Mirror_Ver"] = (IsFlipY) ? "1" : "0";

                // The section is the device type, so one properties file can hold a separate block
                // for each device type.
                SaveNewProperty(videoInput.DeviceType, path);
            }
            catch (Exception exception)
            {
                MessageBox.Show(exception.Message);
            }
        }
        /// <summary>
        /// Writes DicPropertices into the given section of the INI at path; a null dictionary is
        /// skipped without error.
        /// </summary>
        public void SaveNewProperty(string section, string path)
        {
            if (DicPropertices != null)
                IniTool.SaveINI(section, DicPropertices, path);
        }
        #endregion Save Setting Data
        }
    }
