/*
 * Capture flow of the main view model. SetParameter pushes the stored settings back into
 * videoInput through the property setters, and GrabImage wraps one device grab with the JPEG 2000
 * quality and auto-rotate handling that all of TakeNextPicture's grabs go through. TakeNextPicture
 * runs a manual snapshot through book scanning, Hough deskew, second-camera capture or multi-shot
 * merging, then renames the file by barcode, runs OCR, ID and MICR recognition, converts extended
 * formats and adds the result to the photo list. DoGrabsEvent does the same for a file the device
 * has already written during automatic grabbing. The second-camera region opens and drives
 * videoInput2nd.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DaltaTix.VideoControl;
using System.IO;
using System.Threading;
using System.Net.NetworkInformation;
using Microsoft.Win32;
using BitMiracle.LibTiff.Classic;
using System.Linq;
using System.Text;
using System.Windows.Documents;
using System.Windows.Threading;
using System.Xml.Linq;
using System.Security.Principal;
using System.ServiceModel;
using System.Security.AccessControl;

namespace DaltaTix
{
    public partial class ViewModel : ViewModelBase
    {
        /// <summary>
        /// Assigning each backing field to its own property reruns that property's setter, so
        /// whatever the setter does with the value is redone for the current device.
        /// </summary>
        public void SetParameter()
        {
            IsFillBorder = isFillBorder;
            IsFillHold = isFillHold;
            IsThread = isThread;
            IsDeskewChecked = isDeskewChecked;
            IsMugshotChecked = isMugshotChecked;
            MugshotValue = mugshotValue;

            DeskewMethod = deskewMethod;

            videoInput.BinarizeMethod = 1;
            IsColorPreview = isColorPreview;
            videoInput.SetDeviceFOV(FovX, FovY);

            BarcodeScanMethod = barcodeScanMethod;

            Rotate = rotate;

            // DefaultDpi is read back from the device here, after the settings above have been
            // sent; the grab DPI is set to CurrentDpi further down.
            DefaultDpi = videoInput.GetDeviceDPI();

            videoInput.SetAutoRotateDir(PathARModel);
            CommitARPara();

            videoInput.SetGrabbedDPI(CurrentDpi);
            SetDeviceWatermark();

            // These two are reassigned from their own getters only to run their setters again,
            // after SetDeviceWatermark.
            WMarkAlign = WMarkAlign;
            WMergeAlign = WMergeAlign;

            Enhance = enhanceTemp;

            videoInput.SetDeviceNotifyWindow(ParentHandle);

            if (IsFunA3VisionEnabled)
            {
                VisionSize = VisionLevel;
            }
        }

        /// <summary>
        /// ext is the target format's extension and dpi the resolution the saved file should end
        /// with; the returned value is the device grab's success and does not reflect the rotation
        /// or resize steps.
        /// </summary>
        public bool GrabImage(string filename, string ext, Size dpi)
        {
            bool result;
            switch (ext)
            {
                // For JPEG 2000 the device grabs at full JPEG quality (1.0); the user's level is
                // put back after the grab, e.g. jpgLevel 85 gives 0.85.
                case ".jp2":
                    videoInput.JpegQuality = 1f;
                    break;
                default:
                    break;
            }

            // With auto-rotate the frame is grabbed at the device's own DPI, rotated, resized to
            // dpi, and the grab DPI is set to dpi again so the next grab is not left at the device
            // value.
            if (isAutoRotate)
            {
                videoInput.SetGrabbedDPI(videoInput.GetDeviceDPI());
            }

            if (isHDRChecked)
            {
                // HDR hands the control index, delay and three values to the device in a single
                // call instead of a plain grab.
                result = videoInput.HdrTakeThreeImages(filename, HDR_CtrlIndex, HDR_Delay, HDR_Value1, HDR_Value2, HDR_Value3);
            }
            else
            {
                result = videoInput.GrabImage(filename);
            }

            if (isAutoRotate)
            {
                AutoRotate(filename, aR_Method);
                ResizeGrabbedFile(filename, dpi);
                videoInput.SetGrabbedDPI(dpi);
            }


            switch (ext)
            {
                case ".jp2":
                    videoInput.JpegQuality = jpgLevel / 100f;
                    break;
                default:
                    break;
            }

            return result;
        }
        /// <summary>
        /// Makes sure pathMain exists, then asks the user to prepare the background; with isTry the
        /// STRING_SDRTip2 line goes above STRING_SDRTip1.
        /// </summary>
        public void GrabWhiteImage(bool isTry = false)
        {
            if (!Directory.Exists(pathMain))
            {
                System.IO.Directory.CreateDirectory(pathMain);
            }

            StringBuilder msg = new StringBuilder(256);
            if (isTry)
            {
                msg.AppendLine(STRING_SDRTip2);
            }
            msg.Append(STRING_SDRTip1);

            // The grab runs in the dialog's callback, and its success decides whether background
            // removal is turned on.
            CustomDialog.ShowMessage(msg.ToString(), true, () =>
            {
                IsBackRemovalChecked = videoInput.GrabBackgroundFile(WhiteImagePath);
            });

        }
        /// <summary>
        /// Background removal follows whether the saved white image exists; the outcome of loading
        /// it is not checked.
        /// </summary>
        public void LoadWhiteImage()
        {
            if (File.Exists(WhiteImagePath))
            {
                videoInput.LoadDeviceBackgroundFile(WhiteImagePath);
                IsBackRemovalChecked = true;
            }
            else
            {
                IsBackRemovalChecked = false;
            }
        }

        public void TakeNextPicture()
        {
            // canSnapshot stays false for the whole capture; each return below sets it back to
            // true.
            canSnapshot = false;

            // The ruler is switched off for the grab and switched back on at the end and on
            // several failure returns, each time only when IsFovMea is set.
            if (IsFovMea)
            {
                videoInput.SetDeviceRuler(false);
            }

            if (!Directory.Exists(SaveFolder))
            {
                try
                {
                    Directory.CreateDirectory(SaveFolder);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                    canSnapshot = true;
                    return;
                }
            }


            TakePictureTicket ticket;
            // In file-prefix mode the name is SaveFolder plus the selected prefix plus
            // SelectedFormat instead of the next numbered name; a negative index means nothing is
            // selected, so the snapshot is refused.
            if (IsFunFilePrefixDoc)
            {
                if (SelectedFilePrefixIndex < 0)
                {
                    CustomDialog.ShowMessage("无选择学籍", false);
                    canSnapshot = true;
                    return;
                }
                else
                {
                    ticket = new TakePictureTicket(Path.Combine(SaveFolder, SelectedFilePrefix + SelectedFormat), SelectedFormat, "", false);
                }
            }
            else
            {
                ticket = new TakePictureTicket(GetNextFilename(SelectedFormat), SelectedFormat, "", false);
            }

            BarcodeInfo[] barResult = null;
            String[] qrResult = null;
            String ocrResult = null;
            string micrResult = null;
            DataID[] idResult = null;
            Rect ocrRect = Rect.Empty;
            // Book scanning grabs two pages through two masks; mask rects are fractions of the
            // frame, so 0.5 is the centre line, and an all-zero rect is what this code sets to
            // clear the mask.
            if (IsScanBookChecked)
            {
                // The flag is false while the pages are grabbed and set true again on each way out
                // of this block, which also keeps the plain and merge-checked branches below from
                // grabbing again.
                IsScanBookChecked = false;
                videoInput.SetDeviceRuler(false);

                Thread.Sleep(500);
                Rect rect = videoInput.GetDeviceMaskRect();
                // A mask whose four values are all non-zero but that lies wholly on one side of
                // the centre, such as X 0.55, cannot give two pages, so the mask is cleared and
                // the snapshot abandoned with book mode restored.
                if (rect.X != 0 && rect.Y != 0 && rect.Width != 0 && rect.Height != 0)
                {
                    if (rect.X + rect.Width <= 0.5 || rect.X >= 0.5)
                    {
                        videoInput.SetDeviceMaskRect(new Rect(0, 0, 0, 0));
                        IsScanBookChecked = true;
                        videoInput.SetDeviceRuler(true);
                        canSnapshot = true;
                        return;
                    }
                }
                // Method 0 grabs the left part first, method 1 the right part first; with a user
                // mask the left part runs from rect.X to 0.5 and the right part from 0.5 to the
                // mask's right edge, e.g. X 0.1, width 0.8 gives (0.1, 0.4 wide) and (0.5, 0.4
                // wide).
                if (ScanBookMethod == 0)
                {
                    if (rect.X == 0 && rect.Y == 0 && rect.Width == 0 && rect.Height == 0)
                    {
                        videoInput.SetDeviceMaskRect(new Rect(0, 0, 0.5, 1));
                    }
                    else
                    {
                        videoInput.SetDeviceMaskRect(new Rect(rect.X, rect.Y, 0.5 - rect.X, rect.Height));
                    }
                }
                else if (ScanBookMethod == 1)
                {
                    rect = videoInput.GetDeviceMaskRect();
                    if (rect.X == 0 && rect.Y == 0 && rect.Width == 0 && rect.Height == 0)
                    {
                        videoInput.SetDeviceMaskRect(new Rect(0.5, 0, 0.5, 1));
                    }
                    else
                    {
                        videoInput.SetDeviceMaskRect(new Rect(0.5, rect.Y, rect.Width - (0.5 - rect.X), rect.Height));
                    }
                }

                // A failed page grab clears the mask rather than restoring the user's one, and
                // restores book mode and the ruler.
                ticket.result = GrabImage(ticket.filename, SelectedFormatExt, CurrentDpi);
                if (!ticket.result)
                {
                    canSnapshot = true;
                    videoInput.SetDeviceMaskRect(new Rect(0, 0, 0, 0));
                    IsScanBookChecked = true;
                    videoInput.SetDeviceRuler(true);
                    return;
                }
                // ticket.thumbnail is still empty here, so the pages are added without a separate
                // thumbnail.
                PhotoData data1 = new PhotoData(ticket.filename, ticket.thumbnail, SelectPhotoData);
                AddPhotoData(data1);

                Thread.Sleep(500);

                // The second page uses the other half, mirroring the choice made for the first.
                if (ScanBookMethod == 0)
                {
                    if (rect.X == 0 && rect.Y == 0 && rect.Width == 0 && rect.Height == 0)
                    {
                        videoInput.SetDeviceMaskRect(new Rect(0.5, 0, 0.5, 1));
                    }
                    else
                    {
                        videoInput.SetDeviceMaskRect(new Rect(0.5, rect.Y, rect.Width - (0.5 - rect.X), rect.Height));
                    }
                }
                else if (ScanBookMethod == 1)
                {
                    if (rect.X == 0 && rect.Y == 0 && rect.Width == 0 && rect.Height == 0)
                    {
                        videoInput.SetDeviceMaskRect(new Rect(0, 0, 0.5, 1));
                    }
                    else
                    {
                        videoInput.SetDeviceMaskRect(new Rect(rect.X, rect.Y, 0.5 - rect.X, rect.Height));
                    }
                }


                // The second page always gets the next numbered name, even in file-prefix mode.
                ticket.filename = GetNextFilename(SelectedFormat);
                ticket.result = GrabImage(ticket.filename, SelectedFormatExt, CurrentDpi);
                if (!ticket.result)
                {
                    canSnapshot = true;
                    videoInput.SetDeviceMaskRect(new Rect(0, 0, 0, 0));
                    IsScanBookChecked = true;
                    videoInput.SetDeviceRuler(true);
                    return;
                }
                PhotoData data2 = new PhotoData(ticket.filename, ticket.thumbnail, SelectPhotoData);
                AddPhotoData(data2);

                // Afterwards the user's mask, or none, is put back.
                if (rect.X == 0 && rect.Y == 0 && rect.Width == 0 && rect.Height == 0)
                {
                    videoInput.SetDeviceMaskRect(new Rect(0, 0, 0, 0));
                }
                else
                {
                    videoInput.SetDeviceMaskRect(new Rect(rect.X, rect.Y, rect.Width, rect.Height));
                }
                IsScanBookChecked = true;
                videoInput.SetDeviceRuler(true);
            }
            // Deskew grabs to source.jpg in a temp folder and lets the device write its output
            // there; after source.jpg is deleted, every file in that folder becomes a photo, the
            // first taking ticket.filename and the rest new numbered names.
            if (IsHoughDeskewChecked)
            {
                int houghMethod = HoughDeskewMethod;
                string tempFolder = Path.GetTempPath();
                tempFolder = Path.Combine(tempFolder, @"DeskewTempFolder");
                if (!Directory.Exists(tempFolder))
                {
                    Directory.CreateDirectory(tempFolder);
                }
                string tempFile = Path.Combine(tempFolder, "source.jpg");
                ticket.result = GrabImage(tempFile, SelectedFormatExt, CurrentDpi);

                if (ticket.result)
                {
                    if (!File.Exists(tempFile))
                    {
                        canSnapshot = true;
                        return;
                    }
                    int res = videoInput.HoughDeskew(tempFile, tempFolder, houghMethod);
                    DirectoryInfo curFolder = new DirectoryInfo(tempFolder);
                    File.Delete(tempFile);
                    // A result below 1 counts as failure and nothing is saved.
                    if (res >= 1)
                    {
                        int index = 0;
                        foreach (FileInfo fNext in curFolder.GetFiles())
                        {
                            if (index == 0)
                            {
                                // Deleting first lets MoveTo take a name that is already in use,
                                // since FileInfo.MoveTo does not overwrite.
                                File.Delete(ticket.filename);
                                fNext.MoveTo(ticket.filename);
                            }
                            else
                            {
                                ticket.filename = GetNextFilename(SelectedFormat);
                                File.Delete(ticket.filename);
                                fNext.MoveTo(ticket.filename);
                            }
                            index++;
                            PhotoData data = new PhotoData(ticket.filename, ticket.thumbnail, SelectPhotoData);
                            AddPhotoData(data);
                        }
                    }
                    else
                    {
                        canSnapshot = true;
                        return;
                    }
                }
                else
                {
                    canSnapshot = true;
                    return;
                }

            }

            // With a second camera open and merging on, one frame from each camera is combined
            // into one file; PDF and TIFF targets grab to a temporary JPEG first, and the combined
            // result is then written to the target.
            if (IsFun2ndDevice && Is2ndDeviceOpened && IsMergeChecked)
            {
                int mergeValue = mergeMethod;
                int maskIndex = -1;
                string ext = ticket.ext;
                string filename = ticket.filename;
                if (ticket.ext.Equals(".pdf") || ticket.ext.Equals(".tif"))
                {
                    ext = ".jpg";
                    filename = GetTempFilename(ext);
                }
                ticket.result = GrabImage(filename, SelectedFormatExt, CurrentDpi);
                if (!ticket.result)
                {
                    canSnapshot = true;
                    if (IsFovMea)
                    {
                        videoInput.SetDeviceRuler(true);
                    }
                    return;
                }
                string filename2nd = GetTempFilename(ext);
                ticket.result = GrabImage2nd(filename2nd);
                if (!ticket.result)
                {
                    canSnapshot = true;
                    if (IsFovMea)
                    {
                        videoInput.SetDeviceRuler(true);
                    }
                    return;
                }
                string[] files = new string[] { filename, filename2nd };
                // PDF: the frames are combined into the temp JPEG, JpegToPdf turns that into the
                // target, and both temp grabs are deleted.
                if (ticket.ext.Equals(".pdf"))
                {
                    videoInput.CombineImages(files, filename, mergeValue, maskIndex);
                    videoInput.JpegToPdf(new string[] { filename }, ticket.filename);

                    foreach (string file in files)
                    {
                        File.Delete(file);
                    }
                }
                else if (ticket.ext.Equals(".tif"))
                {
                    // TIFF: the same combination is written twice, once as the TIFF and once as a
                    // JPEG used as the thumbnail.
                    ticket.thumbnail = GetTempFilename(".jpg");
                    videoInput.CombineImages(files, ticket.filename, mergeValue, maskIndex);
                    videoInput.CombineImages(files, ticket.thumbnail, mergeValue, maskIndex);

                    foreach (string file in files)
                    {
                        File.Delete(file);
                    }
                }
                else
                {
                    videoInput.CombineImages(files, filename, mergeValue, maskIndex);
                    // 1st device's image reserved as destination file

                    foreach (string file in files)
                    {
                        if (!file.Equals(filename))
                        {
                            File.Delete(file);
                        }
                    }
                }

            }
            else if (IsFun2ndDevice && Is2ndDeviceOpened)
            {
                string directory = Path.GetDirectoryName(ticket.filename);
                string filename = Path.GetFileNameWithoutExtension(ticket.filename);
                string ext = Path.GetExtension(ticket.filename);
                string filename2nd = Path.Combine(directory, filename + "_2nd" + ext);
                TakePictureTicket ticket2nd = new TakePictureTicket(filename2nd, SelectedFormat, "", false);

                ticket.result = GrabImage(ticket.filename, SelectedFormatExt, CurrentDpi);
                if (!ticket.result)
                {
                    canSnapshot = true;
                    if (IsFovMea)
                    {
                        videoInput.SetDeviceRuler(true);
                    }
                    return;
                }

                // A TIFF gets a separate JPEG grab as its thumbnail, which is a second frame, not
                // a conversion of the first.
                if (ticket.ext.Equals(".tif"))
                {
                    ticket.thumbnail = GetTempFilename(".jpg");
                    GrabImage(ticket.thumbnail, SelectedFormatExt, CurrentDpi);
                }

                ticket2nd.result = GrabImage2nd(ticket2nd.filename);
                if (!ticket2nd.result)
                {
                    canSnapshot = true;
                    if (IsFovMea)
                    {
                        videoInput.SetDeviceRuler(true);
                    }
                    return;
                }

                if (ticket2nd.ext.Equals(".tif"))
                {
                    ticket2nd.thumbnail = GetTempFilename(".jpg");
                    GrabImage2nd(ticket2nd.thumbnail);
                }

                PhotoData data2nd = new PhotoData(ticket2nd.filename, ticket2nd.thumbnail, SelectPhotoData);
                AddPhotoData(data2nd);
            }
            else if (!IsMergeChecked && !IsScanBookChecked && !IsHoughDeskewChecked)
            {
                ticket.result = GrabImage(ticket.filename, SelectedFormatExt, CurrentDpi);
                if (!ticket.result)
                {
                    canSnapshot = true;
                    if (IsFovMea)
                    {
                        videoInput.SetDeviceRuler(true);
                    }
                    return;
                }

                if (ticket.ext.Equals(".tif"))
                {
                    ticket.thumbnail = GetTempFilename(".jpg");
                    GrabImage(ticket.thumbnail, SelectedFormatExt, CurrentDpi);
                }

            }
            else if (IsMergeChecked && !IsScanBookChecked && !IsHoughDeskewChecked)
            {
                int mergeValue = MergeMethod;

                string ext = ticket.ext;
                string filename = ticket.filename;
                int imageCount = IsMergeFour ? 4 : 2;
                if (ticket.ext.Equals(".pdf") || ticket.ext.Equals(".tif"))
                {
                    ext = ".jpg";
                    filename = GetTempFilename(ext);
                }
                ticket.result = GrabImage(filename, SelectedFormatExt, CurrentDpi);
                if (!ticket.result)
                {
                    canSnapshot = true;
                    return;
                }

                // filenames is shared view-model state and holds the shots in grab order, which is
                // the order CombineImages receives.
                filenames = new List<string>();
                filenames.Add(filename);
                bool result = false;
                while (filenames.Count < imageCount)
                {
                    cDialog = new CustomDialog(STRING_Smart, false, null, mergeValue == 2 ? filenames.Count : -1);
                    IsMerge = IsMergeFour ? 4 : 2;
                    if (cDialog.ShowDialog().Value) {
                        string filename1 = GetTempFilename(ext);
                        result = GrabImage(filename1, SelectedFormatExt, CurrentDpi);
                        IsHeandPhoto = false;
                        if (!result)
                        {
                            break;
                        }
                        filenames.Add(filename1);
                    }
                    else
                    {
                        result = false;
                        break;
                    }
                }
                if (result)
                {
                    if (ticket.ext.Equals(".pdf"))
                    {
                        // For PDF the shots were grabbed as JPEG, so they are combined into the
                        // first temp file, which JpegToPdf turns into the target before all temps
                        // are deleted.
                        videoInput.CombineImages(filenames.ToArray(), filename, mergeValue, 0);
                        videoInput.JpegToPdf(new string[] { filename }, ticket.filename);

                        foreach (string file in filenames)
                        {
                            File.Delete(file);
                        }
                        IsMerge = 0;
                        IsHeandPhoto = false;
                    }
                    else if (ticket.ext.Equals(".tif"))
                    {
                        ticket.thumbnail = GetTempFilename(".jpg");
                        videoInput.CombineImages(filenames.ToArray(), ticket.filename, mergeValue, 0);
                        videoInput.CombineImages(filenames.ToArray(), ticket.thumbnail, mergeValue, 0);

                        foreach (string file in filenames)
                        {
                            File.Delete(file);
                        }
                        IsMerge = 0;
                        IsHeandPhoto = false;
                    }
                    else
                    {
                        videoInput.CombineImages(filenames.ToArray(), filename, mergeValue, 0);
                        // first image reserved as destination file

                        foreach (string file in filenames)
                        {
                            if (!file.Equals(filename))
                            {
                                File.Delete(file);
                                IsMerge = 0;
                                IsHeandPhoto = false;

                            }
                        }
                    }
                }
                else
                {
                    // Cancelling or a failed grab deletes every shot, including the first, which
                    // for formats other than PDF and TIFF is ticket.filename itself, so nothing is
                    // saved.
                    foreach (string file in filenames)
                    {
                        if (File.Exists(file))
                        {
                            File.Delete(file);
                        }
                    }
                    canSnapshot = true;
                    IsMerge = 0;
                    IsHeandPhoto = false;
                    if (IsFovMea)
                    {
                        videoInput.SetDeviceRuler(true);
                    }
                    return;
                }
            }
            // BarcodeScanMethod 0 turns barcode handling off. With live scanning the device's
            // current results are used and BarcodeSelector picks the text; otherwise the barcode
            // chosen in the preview list is used, and all listed texts are kept in previewBarcodes
            // before the list is cleared.
            if (BarcodeScanMethod != 0)
            {
                string directory = Path.GetDirectoryName(ticket.filename);
                string ext = Path.GetExtension(ticket.filename);
                string filename = string.Empty;
                if (IsBarcodeChecked)
                {
                    barResult = videoInput.GetBarcodeResult();
                    qrResult = videoInput.GetQRcodeResult();
                    if (barResult.Length > 0 && !string.IsNullOrEmpty(barResult[0].Barcode))
                    {
                        filename = BarcodeSelector(barResult, selectedFormSpIndex);
                    }

                }
                else
                {
                    BarcodeModel selectedItem = SelectedBarcodeModel;
                    if (selectedItem != null)
                    {
                        barResult = new BarcodeInfo[] { selectedItem.BarcodeInfo };
                        filename = selectedItem.BarcodeInfo.Barcode;
                        previewBarcodes = BarcodeList.Select(b => b.BarcodeInfo.Barcode).ToArray();
                    }

                    ClearBarcodeList();
                }

                // A usable text renames the file within the same folder and extension, e.g. text
                // A123 gives folder\A123.jpg; a file already there is deleted first, so a repeated
                // barcode replaces the earlier capture.
                if (!string.IsNullOrEmpty(filename) && IsPlainFileName(filename))
                {
                    filename = Path.Combine(directory, filename + ext);

                    if (ticket.filename != filename)
                    {
                        if (File.Exists(filename))
                        {
                            File.Delete(filename);
                        }
                        try
                        {
                            File.Move(ticket.filename, filename);
                            ticket.filename = filename;
                        }
                        catch (Exception ex)
                        {
                            // A failed move keeps the numbered name and processing goes on.
                            MessageBox.Show(ex.Message);
                            canSnapshot = true;
                            if (IsFovMea)
                            {
                                videoInput.SetDeviceRuler(true);
                            }
                        }
                    }
                }
            }

            // Video OCR is used when that feature is on and lang is non-zero; otherwise MODI OCR
            // runs with ocrLang for lang 2 and the selected list language for other values, and
            // only the MODI path yields a text rect.
            if (isOcrChecked)
            {
                if (IsFunOcrUseVideo && lang != 0)
                {
                    ocrResult = videoInput.DoOCR(ticket.filename, ocrLang);
                }
                else
                {
                    int ocrLanguage;
                    if (lang == 2)
                    {
                        ocrLanguage = ocrLang;
                    }
                    else
                    {
                        ocrLanguage = selectedLangIndex;
                    }
                    ModiOcr.ModiInfo info = ModiOcr.DoModiOcr(ticket.filename, ocrLanguage, 1);
                    ocrResult = info.strValue;
                    ocrRect = info.rect;
                }
                // An empty result only warns; the picture is still kept.
                if (IsFunOcrResultException && string.IsNullOrEmpty(ocrResult))
                {
                    CustomDialog.ShowMessage(ocrResultException, false);
                }
            }

            if (IsIdReaderChecked)
            {
                idResult = DoIdOCR(ticket.filename);
            }

            if (IsMicrChecked)
            {
                micrResult = Micr.DoMicr(ticket.filename);
            }

            // Format index 6 is converted by ImageMagickConvert, which returns the new file name;
            // for a .jp2 sub-format the unconverted file is first copied under a .jpg temp name to
            // serve as the thumbnail.
            if (SelectedFormatIndex == 6)
            {
                if (IsFunExtendExt)
                {
                    switch (SubFormat)
                    {
                        case ".jp2":
                            ticket.thumbnail = GetTempFilename(".jpg");
                            File.Copy(ticket.filename, ticket.thumbnail);
                            break;
                        default:
                            break;
                    }
                }

                ticket.filename = ImageMagickConvert(ticket.filename);
            }

            // Only formats below index 5, or extended ones GetExtendExtSupport accepts, go into
            // the photo list with their results; other files are saved with just a tip showing the
            // path.
            if (SelectedFormatIndex < 5 || GetExtendExtSupport(SelectedFormatExt))
            {
                PhotoData data = new PhotoData(ticket.filename, ticket.thumbnail, SelectPhotoData);
                if (barResult != null)
                {
                    data.BarResult = barResult.Select(b => b.Barcode).ToArray();
                }
                data.QrResult = qrResult;
                data.OcrResult = ocrResult;
                data.OcrRect = ocrRect;
                data.MicrResult = micrResult;
                data.IdResult = idResult;
                AddPhotoData(data);

                // On tab 1 the photo opens in the viewer, and RecogPageIndex ends on the last
                // enabled result kind (barcode 0, OCR 1, MICR 2), so with all three on it is 2.
                if (SelectedTab == 1)
                {
                    SelectedPhotoItem = data;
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

            // Prefix mode steps to the next prefix after each snapshot; at the last prefix the
            // index stays put and a completion tip is shown.
            if (IsFunFilePrefixDoc)
            {
                if (SelectedFilePrefixIndex < FilePrefixList.Count - 1)
                {
                    SelectedFilePrefixIndex += 1;
                }
                else
                {
                    winTip.ShowMessage("完成");
                }
            }
            canSnapshot = true;
            if (IsFovMea)
            {
                videoInput.SetDeviceRuler(true);
            }
        }

        /// <summary>
        /// Handles one automatic grab the device has already saved, with index carrying its
        /// sequence number; failures here switch IsAutoGrabChecked off instead of returning an
        /// error.
        /// </summary>
        public void DoGrabsEvent(IntPtr index)
        {
            RefreshExpFlag();
            if (!Directory.Exists(SaveFolder))
            {
                try
                {
                    Directory.CreateDirectory(SaveFolder);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                    IsAutoGrabChecked = false;
                    return;
                }
            }

            winTip.ShowMessage(IsTimerGrab ? STRING_Timer : STRING_Smart);

            // In book mode the device's file is not used: a full book-scan snapshot is taken and
            // the device's file, named as below, is deleted.
            if (IsScanBookChecked)
            {
                TakeNextPicture();
                var path = Path.Combine(grabsInfo.folder, grabsInfo.fileHeader);
                path = string.Format("{0}{1:0000}{2}", path, index.ToInt32(), grabsInfo.ext);
                if (File.Exists(path))
                {
                    File.Delete(path);
                }
                return;
            }

            string filename = GetNextFilename(grabsInfo.ext);
            string thumbnail = string.Empty;
            string srcPath = Path.Combine(grabsInfo.folder, grabsInfo.fileHeader);
            // The device's file is folder + fileHeader + the index in four digits + ext, e.g. IMG,
            // 7 and .jpg give IMG0007.jpg.
            srcPath = string.Format("{0}{1:0000}{2}", srcPath, index.ToInt32(), grabsInfo.ext);

            try
            {
                if (File.Exists(srcPath))
                {
                    BarcodeInfo[] barResult = null;
                    String[] qrResult = null;
                    String ocrResult = null;
                    String micrResult = null;
                    Rect ocrRect = Rect.Empty;
                    DataID[] idResult = null; 
                    // A TIFF gets its JPEG thumbnail from a fresh grab on videoInput directly, so
                    // GrabImage's quality and rotation handling does not apply to it.
                    if (grabsInfo.ext.Equals(".tif"))
                    {
                        thumbnail = GetTempFilename(".jpg");
                        videoInput.GrabImage(thumbnail);
                    }

                    if (BarcodeScanMethod != 0)
                    {
                        string barcode = string.Empty;
                        if (IsBarcodeChecked)
                        {
                            barResult = videoInput.GetBarcodeResult();
                            qrResult = videoInput.GetQRcodeResult();
                            if (barResult.Length > 0 && !string.IsNullOrEmpty(barResult[0].Barcode))
                            {
                                barcode = BarcodeSelector(barResult, selectedFormSpIndex);
                            }

                        }
                        else
                        {
                            BarcodeModel selectedItem = SelectedBarcodeModel;
                            if (selectedItem != null)
                            {
                                barResult = new BarcodeInfo[] { selectedItem.BarcodeInfo };
                                barcode = selectedItem.BarcodeInfo.Barcode;
                                previewBarcodes = BarcodeList.Select(b => b.BarcodeInfo.Barcode).ToArray();
                            }

                            ClearBarcodeList();
                        }

                        // Unlike TakeNextPicture, the barcode name goes under SaveFolder and is
                        // used only when no file has that name yet, so nothing is replaced;
                        // otherwise the numbered name stays.
                        if (!string.IsNullOrEmpty(barcode) && IsPlainFileName(barcode))
                        {
                            barcode = Path.Combine(SaveFolder, barcode + grabsInfo.ext);

                            if (!File.Exists(barcode))
                            {
                                filename = barcode;
                            }
                        }
                    }

                    // Recognition reads srcPath before it is moved or merged.
                    if (isOcrChecked)
                    {
                        if (IsFunOcrUseVideo && lang != 0)
                        {
                            ocrResult = videoInput.DoOCR(srcPath, ocrLang);
                        }
                        else
                        {
                            int ocrLanguage;
                            if (lang == 2)
                            {
                                ocrLanguage = ocrLang;
                            }
                            else
                            {
                                ocrLanguage = selectedLangIndex;
                            }
                            ModiOcr.ModiInfo info = ModiOcr.DoModiOcr(srcPath, ocrLanguage, 1);
                            ocrResult = info.strValue;
                            ocrRect = info.rect;
                        }
                    }

                    if (IsIdReaderChecked)
                    {
                        idResult = DoIdOCR(srcPath);
                    }

                    if (IsMicrChecked)
                    {
                        micrResult = Micr.DoMicr(srcPath);
                    }

                    // Any open second camera is merged here whether or not merging is checked,
                    // except for PDF; a TIFF merges its JPEG thumbnail with the second frame,
                    // while other formats merge the device's file and then delete both inputs.
                    if (IsFun2ndDevice && Is2ndDeviceOpened && grabsInfo.ext != ".pdf")
                    {
                        int mergeMethod = this.mergeMethod;
                        string ext = grabsInfo.ext;
                        if (grabsInfo.ext.Equals(".tif"))
                        {
                            ext = ".jpg";
                        }
                        string filename2nd = GetTempFilename(ext);
                        GrabImage2nd(filename2nd);

                        if (grabsInfo.ext.Equals(".tif"))
                        {
                            string[] files = new string[] { thumbnail, filename2nd };

                            videoInput.CombineImages(files, filename, mergeMethod, 0);
                            videoInput.CombineImages(files, thumbnail, mergeMethod, 0);

                            if (File.Exists(filename2nd))
                            {
                                File.Delete(filename2nd);
                            }
                        }
                        else
                        {
                            string[] files = new string[] { srcPath, filename2nd };

                            videoInput.CombineImages(files, filename, mergeMethod, 0);

                            foreach (string file in files)
                            {
                                File.Delete(file);
                            }
                        }
                    }
                    else
                    {
                        // File.Move throws if the target exists, and the catch below turns that
                        // into a message.
                        File.Move(srcPath, filename);
                    }
                    // Rotation is applied here because the device wrote the file without going
                    // through GrabImage.
                    if (IsAutoRotate)
                    {
                        AutoRotate(filename, AR_Method);
                    }

                    // Indexes above 5 are extended formats converted to actualExt at JpgLevel; a
                    // .jp2 target first copies the unconverted file as the thumbnail.
                    if (grabsInfo.extIndex > 5)
                    {
                        switch (grabsInfo.actualExt)
                        {
                            case ".jp2":
                                thumbnail = GetTempFilename(".jpg");
                                File.Copy(filename, thumbnail);
                                break;
                            default:
                                break;
                        }
                        filename = ImageMagickConvert(filename, grabsInfo.actualExt, JpgLevel);
                    }

                    // Index 5 is added only when GetExtendExtSupport accepts it; unlike
                    // TakeNextPicture, no tip is shown for files left out.
                    if (grabsInfo.extIndex < 5 || GetExtendExtSupport(grabsInfo.actualExt))
                    {
                        PhotoData data = new PhotoData(filename, thumbnail, SelectPhotoData);
                        if (barResult != null)
                        {
                            data.BarResult = barResult.Select(b => b.Barcode).ToArray();
                        }
                        data.QrResult = qrResult;
                        data.OcrResult = ocrResult;
                        data.OcrRect = ocrRect;
                        data.MicrResult = micrResult;
                        data.IdResult = idResult;
                        AddPhotoData(data);
                        if (SelectedTab == 1)
                        {
                            SelectedPhotoItem = data;
                            ViewPhotoData();
                        }
                    }
                }
                else
                {
                    IsAutoGrabChecked = false;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                IsAutoGrabChecked = false;
            }

        }

        public void SetDeviceFilter(string value, bool isPass)
        {
            // Splits a comma-separated list and drops empty entries, so a,,b gives two entries; a
            // null or empty value sets the filter to null.
            deviceFilter = string.IsNullOrEmpty(value) ? null : value.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            isDeviceFilterPass = isPass;
        }

        private static bool IsPlainFileName(string name)
        {
            // True when the name holds none of the characters Path.GetInvalidFileNameChars lists,
            // which include the path separators, so a barcode text cannot place the file in
            // another folder.
            return name.IndexOfAny(Path.GetInvalidFileNameChars()) < 0;
        }

        #region 2nd Camera
        public bool Is2ndDeviceOpened
        {
            get { return is2ndDeviceOpened; }
            set
            {
                is2ndDeviceOpened = value;
                OnPropertyChanged("Is2ndDeviceOpened");
            }
        }

        public List<String> Resolution2ndList
        {
            get { return resolution2ndList; }
            set
            {
                resolution2ndList = value;

                OnPropertyChanged("Resolution2ndList");
            }
        }

        /// <summary>
        /// A negative index is stored but not sent, so clearing the selection leaves the camera's
        /// resolution unchanged; any other value needs videoInput2nd to exist.
        /// </summary>
        public int Selected2ndResolutionIndex
        {
            get { return selected2ndResolutionIndex; }
            set
            {
                selected2ndResolutionIndex = value;
                if (selected2ndResolutionIndex >= 0)
                {
                    videoInput2nd.Resolution = selected2ndResolutionIndex;
                }
                OnPropertyChanged("Selected2ndResolutionIndex");
            }
        }

        /// <summary>
        /// Is2ndDeviceOpened is false while opening. The device is created, opened and started on a
        /// worker thread; RunWorkerCompleted then builds the resolution list, sets the opened flag
        /// from the result and asks WPF to requery commands so their enabled state follows the
        /// camera.
        /// </summary>
        public void OpenVideo2nd(IntPtr handle, int index)
        {
            Is2ndDeviceOpened = false;
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += (sender, e) =>
            {
                videoInput2nd = new VideoInput();
                videoInput2nd.CreateInput(handle);
                bool result = videoInput2nd.OpenDevice(index);

                if (result)
                {
                    Dictionary<String, String> propLoad = new Dictionary<string, string>();
                    // The Resolution key is seeded empty; if it is still empty after loading from
                    // the section named by DeviceType, the device keeps its own format.
                    propLoad.Add("Resolution", "");
                    IniTool.LoadINI(videoInput2nd.DeviceType, propLoad, PropPath);
                    String resolution = propLoad["Resolution"];
                    if (!String.IsNullOrEmpty(resolution))
                    {
                        videoInput2nd.SetDeviceFormatName(resolution);
                    }

                    videoInput2nd.StartPlayDevice();
                }

                e.Result = result;
            };
            worker.RunWorkerCompleted += (sender, e) =>
            {
                Create2ndResolutionList();
                Is2ndDeviceOpened = (bool)e.Result;
                CommandManager.InvalidateRequerySuggested();
            };
            worker.RunWorkerAsync();
        }

        /// <summary>
        /// Does nothing when no second camera was created; the opened flag and the reference are
        /// left as they are.
        /// </summary>
        public void CloseVideo2nd()
        {
            if (videoInput2nd != null)
            {
                videoInput2nd.ReleaseVideoInput();
            }
        }

        /// <summary>
        /// Grabs straight from the second camera, without GrabImage's JPEG 2000 quality or
        /// auto-rotate steps; videoInput2nd must have been created by OpenVideo2nd.
        /// </summary>
        public bool GrabImage2nd(string filename)
        {
            return videoInput2nd.GrabImage(filename);
        }
        #endregion
    }
}
