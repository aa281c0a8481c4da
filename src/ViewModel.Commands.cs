/*
 * Exposes the view model's user actions as commands that are created lazily: each getter builds a
 * RelayCommand the first time it is read and caches it in a backing field, so later reads and
 * bindings get the same instance. Most commands hand off to methods elsewhere in the class. Some
 * carry a can-execute predicate that reports false while a file is missing, a handler is unset, or
 * a tool window is open. For the tool windows, the Closed handler is attached before Show and the
 * flag is set after Show, so the predicate stays false until the window closes. The ID-card
 * command runs its web call on a BackgroundWorker that starts only once its modal dialog has
 * rendered.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using Microsoft.Win32;
namespace DaltaTix
{
    public partial class ViewModel : ViewModelBase
    {
        /// <summary>
        /// Passes SaveFolder and the fixed name "AgentForm.pdf" to JpgToPdf. Only when that returns
        /// true does it clear the viewer and show a success dialog naming the file; on false
        /// nothing is shown.
        /// </summary>
        public ICommand CM_ExportAsPDFsp
        {
            get
            {
                return _ExportAsPDFsp ?? (_ExportAsPDFsp = new RelayCommand(arg =>
                    {
                        var fName = "AgentForm.pdf";
                        if (JpgToPdf(SaveFolder, fName))
                        {
                            MViewer.ClearContent();
                            CustomDialog cd = new CustomDialog(string.Format("{0}\n{1}", STRING_PdfSuccess, fName), false);
                            cd.ShowDialog();
                        }
                    }));
            }
        }
        /// <summary>
        /// Picks an export mode from the command parameter: 1 exports the open file, 2 exports
        /// photo data with barcode as ".tif", 3 exports all photo data, and any other integer
        /// exports photo data.
        /// </summary>
        public ICommand CM_ExportAsTiff
        {
            get
            {
                return _ExportAsTiff ?? (_ExportAsTiff = new RelayCommand(arg =>
                {
                    // The parameter is unboxed straight to int, so it must be a boxed int. A null
                    // parameter throws NullReferenceException, and a string such as "1" throws
                    // InvalidCastException.
                    var type = (int)arg;
                    switch (type)
                    {
                        case 1:
                            SaveOpenFileAsTiff();
                            break;
                        case 2:
                            SavePhotoDataWithBarcode(".tif");
                            break;
                        case 3:
                            SaveAllPhotoDataAsTiff();
                            break;
                        default:
                            SavePhotoDataAsTiff();

                            break;
                    }

                }));
            }
        }
        /// <summary>
        /// Only parameter 1 prints the open files. Parameter 2 and every other integer both print
        /// photo data. The same unboxing rule as the TIFF export applies.
        /// </summary>
        public ICommand CM_PrintFiles
        {
            get
            {
                return _PrintFiles ?? (_PrintFiles = new RelayCommand(arg =>
                {
                    var type = (int)arg;
                    switch (type)
                    {
                        case 1:
                            PrintOpenFiles();
                            break;
                        case 2:
                            PrintPhotoData();
                            break;
                        default:
                            PrintPhotoData();
                            break;
                    }

                }));
            }
        }
        /// <summary>
        /// Enabled only while the file at ExeExtend exists. The predicate is re-queried, so the
        /// command disables itself again if that file is removed.
        /// </summary>
        public ICommand CM_RunExtentExe
        {
            get
            {
                return _RunExtentExe ?? (_RunExtentExe = new RelayCommand(arg =>
                    {
                        // The order matters: the name is reserved first, the image is grabbed into
                        // that file with the selected extension and DPI, and only then is the same
                        // name handed to RunImgExtend, which therefore receives the file just
                        // written.
                        string fileName = GetNextFilename(SelectedFormat);
                        GrabImage(fileName, SelectedFormatExt, CurrentDpi);
                        RunImgExtend(fileName);
                    },
                () => File.Exists(ExeExtend)));
            }
        }

        /// <summary>
        /// Enabled only while the help document exists at docHelpPath; it is opened through
        /// RunProcess with no arguments.
        /// </summary>
        public ICommand CM_ShowHelp
        {
            get
            {
                return _ShowHelp ?? (_ShowHelp = new RelayCommand(arg =>
                    {
                        RunProcess(docHelpPath, string.Empty);
                    },
                () => File.Exists(docHelpPath)));
            }
        }

        public ICommand CM_ShowDevelop
        {
            get
            {
                return _ShowDevelop ?? (_ShowDevelop = new RelayCommand(arg =>
                {
                    // Invoking the command does nothing unless the O key is held down at that
                    // moment, so an ordinary click or shortcut alone never opens the panel. The
                    // predicate disables it while isDevelopOpened is true.
                    if (Keyboard.IsKeyDown(Key.O))
                    {
                        ShowDevelop();
                    }
                },
                () => !isDevelopOpened));
            }
        }

        /// <summary>
        /// The predicate requires at least one OnSaveDocument subscriber, which guards both Invoke
        /// calls below against a null delegate.
        /// </summary>
        public ICommand CM_ExportResult
        {
            get
            {
                return _ExportResult ?? (_ExportResult = new RelayCommand(arg =>
                    {
                        // In this mode no dialog is shown. SaveFolder is created if missing, and
                        // the file gets a local-time stamp of fourteen digits (year, month, day,
                        // hour, minute, second) with a ".doc" extension, so names are distinct
                        // only to the second.
                        if (IsFunOcrExportII)
                        {
                            if (!Directory.Exists(SaveFolder))
                            {
                                Directory.CreateDirectory(SaveFolder);
                            }
                            string fileName = System.IO.Path.Combine(SaveFolder, String.Format("{0:yyyyMMddHHmmss}.doc", DateTime.Now));
                            OnSaveDocument.Invoke(fileName, ".doc");
                            winTip.ShowMessage(string.Format("{0}\n{1}", STRING_SaveComplete, fileName));
                        }
                        else
                        {
                            // A null or empty name means the dialog was cancelled and nothing is
                            // saved. The extension of the chosen name is passed along so the
                            // handler can choose the output format.
                            string fileName = SaveDocDialog();
                            if (!string.IsNullOrEmpty(fileName))
                            {
                                OnSaveDocument.Invoke(fileName, Path.GetExtension(fileName));
                            }
                        }
                    }, () => OnSaveDocument != null));
            }
        }
        /// <summary>
        /// Enabled only while MViewer exists. The export is skipped when the save dialog returns no
        /// name.
        /// </summary>
        public ICommand CM_ExportIdResut
        {
            get
            {
                return _ExportIdResut ?? (_ExportIdResut = new RelayCommand(arg =>
                {
                    string fileName = SaveDocDialog();
                    if (!string.IsNullOrEmpty(fileName))
                    {
                        MViewer.ExportIdResult(fileName);
                    }
                }, () => MViewer != null));
            }
        }

        public ICommand CM_HistroyDelete
        {
            get
            {
                return _HistroyDelete ?? (_HistroyDelete = new RelayCommand(arg =>
                    {
                        // The message text follows Lang: 1 picks msgDeleteFile1, 2 picks
                        // msgDeleteFile2, and any other value picks msgDeleteFile0. HistoryDelete
                        // is passed as the dialog's callback, and the dialog is kept in
                        // deleteDialog and shown modally over ParentWin.
                        deleteDialog = new DeleteAllFileDialog(Lang == 1 ? msgDeleteFile1 : Lang == 2 ? msgDeleteFile2 : msgDeleteFile0, true, HistoryDelete) { Owner = ParentWin };
                        deleteDialog.ShowDialog();
                    }));
            }
        }

        public ICommand CM_SelectAllPhoto
        {
            get
            {
                return _SelectAllPhoto ?? (_SelectAllPhoto = new RelayCommand(arg =>
                {
                    // Multi-selection mode is switched on before items are marked, so selecting a
                    // second item does not replace the first. With an empty PhotoList only the
                    // mode changes.
                    if (!IsPhotoMultiSelection)
                    {
                        IsPhotoMultiSelection = true;
                    }
                    // The loop runs from the end, but it only sets flags, so the direction does
                    // not change the outcome: every item ends up selected.
                    for (int i = PhotoList.Count - 1; i >= 0; i--)
                    {
                        var selected = PhotoList[i];
                        selected.IsSelected = true;
                    }
                }));
            }
        }

        public ICommand CM_CancelSelectedPhoto
        {
            get
            {
                return _CancelSelectedPhoto ?? (_CancelSelectedPhoto = new RelayCommand(arg =>
                {
                    // Clears the selection by writing -1 to SelectedPhoto.
                    SelectedPhoto = -1;
                }));
            }
        }


        public ICommand CM_OpenPhotoFile
        {
            get
            {
                return _OpenPhotoFile ?? (_OpenPhotoFile = new RelayCommand(arg =>
                {
                    OpenPhotoFile();
                }));
            }
        }
        public ICommand CM_DoOcrPhoto
        {
            get
            {
                return _DoOcrPhoto ?? (_DoOcrPhoto = new RelayCommand(arg =>
                {
                    try
                    {
                        // The selection is read once, so filenameList and items share the same
                        // indexes. Each result at index i is written back to items[i].
                        var items = SelectedPhotoItems;

                        var filenameList = items
                                 .Select(data => data.Filename)
                                 .ToArray();
                        // The video-device OCR path is used only when that feature is on and lang
                        // is non-zero. Otherwise the batch engine in the else branch runs.
                        if (IsFunOcrUseVideo && lang != 0)
                        {
                            // Before any real work, helloworld.jpg from startupPath is OCR'd with
                            // language 0 as a probe. An empty result shows ocrResultException and
                            // returns before any item is changed.
                            var modiTestFile = System.IO.Path.Combine(startupPath, "helloworld.jpg");
                            var testResult = videoInput.DoOCR(modiTestFile, 0);
                            if (string.IsNullOrEmpty(testResult))
                            {
                                CustomDialog cd = new CustomDialog(ocrResultException, false);
                                cd.Owner = ParentWin;
                                cd.ShowDialog();
                                return;
                            }
                            for (int i = 0; i < filenameList.Length; i++)
                            {
                                items[i].OcrResult = videoInput.DoOCR(filenameList[i], ocrLang);
                            }
                        }else
                        {
                            // The language index is ocrLang when lang is 2 and selectedLangIndex
                            // in every other case. Each result provides both the recognised text
                            // and its rectangle.
                            var modiIndex = lang == 2 ? ocrLang : selectedLangIndex;
                            var modiResult = ModiOcr.DoModiOcrBatch(filenameList, modiIndex, 1, null);
                            // The loop is bounded by the result count but indexes items. It
                            // therefore relies on the batch returning one result per file, in
                            // input order.
                            for (int i = 0; i < modiResult.Length; i++)
                            {
                                items[i].OcrResult = modiResult[i].strValue;
                                items[i].OcrRect = modiResult[i].rect;
                            }
                        }

                        // After recognition, the current item is redisplayed and tab 1 is
                        // selected, presumably to show the results.
                        ViewPhotoData(SelectedPhotoItem);
                        SelectedTab = 1;

                    }
                    catch (Exception ex)
                    {
                        // Any failure from the probe, the OCR calls or the display becomes a
                        // message box. Items updated before the failure keep their new OcrResult.
                        CustomDialog.ShowMessage(ex.Message);
                    }
                }));
            }
        }

        public ICommand CM_DoCloudEye
        {
            get
            {
                return _DoCloudEye ?? (_DoCloudEye = new RelayCommand(arg =>
                {
                    CloudEyeRecognition();
                }));
            }
        }
        public ICommand CM_DoZXFace
        {
            get
            {
                return _DoZXFace ?? (_DoZXFace = new RelayCommand(arg =>
                {
                    ZXFaceRecognition();
                }));
            }
        }

        public ICommand CM_VerifyMODI
        {
            get
            {
                return _VerifyMODI ?? (_VerifyMODI = new RelayCommand(arg =>
                    {
                        // The check runs only while hasMODI is false and video OCR is off. Once it
                        // succeeds, later executions do nothing. The single & evaluates both
                        // boolean operands, with the same result as && here.
                        if (!hasMODI & !IsFunOcrUseVideo)
                        {
                            // The sample is read with ocrLang when Lang is 2, and otherwise with
                            // SelectedLangIndex.
                            var idx = Lang == 2 ? ocrLang : SelectedLangIndex;
                            var ocrResult = ModiOcr.DoModiOcr(ocrSampleName, idx, 0);
                            // Detection requires the OCR text of the sample image to equal
                            // "123456789" exactly. This is an ordinal comparison, so extra spaces
                            // or line breaks count as failure.
                            hasMODI = ocrResult.strValue.Equals("123456789");
                            // On failure, the missing-engine message is shown and both the OCR and
                            // ID-reader options are switched off. hasMODI stays false, so the
                            // check runs again next time.
                            if (!hasMODI)
                            {
                                CustomDialog cd = new CustomDialog(STRING_NoMODI);
                                cd.ShowDialog();
                                isOcrChecked = false;
                                IsIdReaderChecked = false;
                            }
                        }
                    }));
            }
        }

        public ICommand CM_ShowDeviceEnhance
        {
            get
            {
                return _ShowDeviceEnhance ?? (_ShowDeviceEnhance = new RelayCommand(arg =>
                    {
                        // The window is non-modal and shares this view model as its DataContext,
                        // so its bindings act on the same state as the main window.
                        WinEnhance win = new WinEnhance()
                        {
                            DataContext = this,
                            Owner = ParentWin
                        };
                        win.Closed += (sender, e) => { isEnhanceOpened = false; };
                        win.Show();
                        isEnhanceOpened = true;
                    },
                        () => !isEnhanceOpened));
            }
        }


        public ICommand CM_Snapshot
        {
            get
            {
                // Enabled only while the camera is open and canSnapshot is true. Each execution
                // takes the next picture.
                return _Snapshot ?? (_Snapshot = new RelayCommand(arg => TakeNextPicture(), () => isCamOpened && canSnapshot));
            }
        }
        #region Select Folder
        public ICommand CM_SelectSaveFolder
        {
            get
            {
                return _SelectSaveFolder ?? (_SelectSaveFolder = new RelayCommand(arg =>
                    {
                        // A WinForms folder browser is used. It starts at the current SaveFolder
                        // only when that folder exists, and cancelling leaves SaveFolder
                        // unchanged.
                        var fbd = new System.Windows.Forms.FolderBrowserDialog();
                        fbd.ShowNewFolderButton = true;
                        if (Directory.Exists(SaveFolder))
                        {
                            fbd.SelectedPath = SaveFolder;
                        }
                        if (fbd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                        {
                            SaveFolder = fbd.SelectedPath;
                        }


                    }));
            }
        }

        public ICommand CM_OpenSaveFolder
        {
            get
            {
                return _OpenSaveFolder ?? (_OpenSaveFolder = new RelayCommand(arg =>
                {
                    if (Directory.Exists(SaveFolder))
                    {
                        // Passing a directory path to Process.Start opens it in the shell's file
                        // browser.
                        Process.Start(SaveFolder);
                    } else
                    {
                        // The missing-folder message is chosen by Lang 0, 1 or 2. Any other Lang
                        // value shows nothing.
                        if (Lang == 0)
                        {
                            winTip.ShowMessage(STRING_SaveFile0);
                        }
                        if (Lang == 1)
                        {
                            winTip.ShowMessage(STRING_SaveFile1);
                        }
                        if (Lang == 2)
                        {
                            winTip.ShowMessage(STRING_SaveFile2);
                        }
                    }
                    
                }));
            }
        }
        #endregion

        #region Button Command
        public ICommand CM_ChangeAutoGrab
        {
            get
            {
                return _ChangeAutoGrab ?? (_ChangeAutoGrab = new RelayCommand(arg =>
                {
                    // The auto-grab panel is always expanded, even when this toggle turns the
                    // option off.
                    IsAutoGrabExpanded = true;
                    IsAutoGrabChecked = !IsAutoGrabChecked;
                }
                ));
            }
        }

        public ICommand CM_ChangeExpandHistory
        {
            get
            {
                return _ChangeExpandHistory ?? (_ChangeExpandHistory = new RelayCommand(arg =>
                {
                    IsHistoryExpended = !IsHistoryExpended;
                }));
            }
        }

        public ICommand CM_ChangeTab
        {
            get
            {
                return _ChangeTab ?? (_ChangeTab = new RelayCommand(arg =>
                {
                    // Flips between tabs 0 and 1. Any other current value also becomes 0.
                    SelectedTab = SelectedTab == 0 ? 1 : 0;
                }));
            }
        }

        public ICommand CM_SetRotation
        {
            get
            {
                return _SetRotation ?? (_SetRotation = new RelayCommand(arg =>
                {
                    // A null parameter means 0 degrees. Otherwise Convert.ToInt16 accepts numbers
                    // and numeric strings, so "90" gives 90. A non-numeric string throws
                    // FormatException and a value outside the short range throws
                    // OverflowException.
                    int deg = 0;
                    if (arg != null)
                    {
                        deg = System.Convert.ToInt16(arg);
                    }
                    Rotate = deg;
                }));
            }
        }

        /// <summary>
        /// Uses the same parameter conversion as CM_SetRotation. The angle goes to ImageRotate
        /// instead of the Rotate property.
        /// </summary>
        public ICommand CM_SetImageRotation
        {
            get
            {
                return _SetImageRotation ?? (_SetImageRotation = new RelayCommand(arg =>
                    {
                        int deg = 0;
                        if (arg != null)
                        {
                            deg = System.Convert.ToInt16(arg);
                        }
                        ImageRotate(deg);
                    }));
            }
        }

        public ICommand CM_ChangeMerge
        {
            get
            {
                return _ChangeMerge ?? (_ChangeMerge = new RelayCommand(arg =>
                {
                    // Copies the current IsMergeChecked value into IsMergeExpanded, so the panel
                    // opens when merging is enabled and closes when it is disabled.
                    IsMergeExpanded = IsMergeChecked;
                }));
            }
        }

        public ICommand CM_InvokeWebService
        {
            get
            {
                return _InvokeWebService ?? (_InvokeWebService = new RelayCommand(arg =>
                {
                    // The selected option's Id is read on the UI thread before the worker starts.
                    // When nothing is selected, an empty string is used.
                    var jsbh = WsSelectedOption == null ? string.Empty : WsSelectedOption.Id;
                    // The card scan runs synchronously on the UI thread. If it fails, its error
                    // text is shown and no dialog or upload follows.
                    IdcardAPI.IdcardInfo data = IdcardAPI.Scan();

                    if (!data.isSuccess)
                    {
                        CustomDialog.ShowMessage(data.errorMsg);
                    }
                    else
                    {
                        var idDialog = new IdDialog();
                        var worker = new BackgroundWorker();
                        worker.DoWork += ((sender, e) =>
                        {
                            // The upload is sent with these keys: id (a fresh value from
                            // GetUniKey), zjh (card id), jsbh, xm (name) and dz (address).
                            var id = GetUniKey();
                            Dictionary<string, string> param = new Dictionary<string, string>();
                            param.Add("id", id);
                            param.Add("zjh", data.id);
                            param.Add("jsbh", jsbh);
                            param.Add("xm", data.name);
                            param.Add("dz", data.address);
                            // Uri and Method are assigned right before Execute, inside the worker,
                            // so each upload uses the current webServiceUri and webServiceMethod
                            // values.
                            WebService.Uri = webServiceUri;
                            WebService.Method = webServiceMethod;
                            e.Result = WebService.Execute(param);
                        });

                        worker.RunWorkerCompleted += ((sender, e) =>
                        {
                            // The worker is started from the dialog's ContentRendered event, so
                            // the dialog is normally visible already and this wait ends at once.
                            while (!idDialog.IsVisible)
                            {
                                Thread.Sleep(100);
                            }

                            // e.Result is read only when no error occurred, because reading Result
                            // after a failure throws. An exception's message takes the place of
                            // the service's reply.
                            var result = e.Error != null ? e.Error.Message : e.Result as string;

                            // Success is 1 only when the reply is exactly "1". Any other reply,
                            // including an error message, gives 0, and the raw text is passed
                            // along for display.
                            idDialog.SetUploadResult((result == "1" ? 1 : 0), result);
                            idDialog.StopLoading();
                            idDialog.SetData(data.name, data.id, data.birth, data.nation, data.sex, data.address,
                                             data.bitmap);
                        });
                        // Started once the dialog shows, so that it is visible when the worker completes.
                        idDialog.ContentRendered += ((sender, e) => worker.RunWorkerAsync());
                        // Loading starts before the dialog is shown. ShowDialog then blocks this
                        // command until the user closes the dialog.
                        idDialog.StartLoading();
                        idDialog.ShowDialog();
                    }
                },
                () => IsFunWebService));
            }
        }
        #endregion
        #region Watermark
        public ICommand CM_SelectWatermarkImage
        {
            get
            {
                return _SelectWatermarkImage ?? (_SelectWatermarkImage = new RelayCommand(arg =>
                    {
                        // Cancelling the file dialog leaves the current watermark in place.
                        // Otherwise the new path is stored first, because SetDeviceWatermark
                        // applies whatever WMarkImgPath holds.
                        var fileName = OpenFileDialog();
                        if (string.IsNullOrEmpty(fileName))
                        {
                            return;
                        }
                        else
                        {
                            WMarkImgPath = fileName;
                            SetDeviceWatermark();
                        }
                    }));
            }
        }
        public ICommand CM_ClearWatermarkImage
        {
            get
            {
                return _ClearWatermarkImage ?? (_ClearWatermarkImage = new RelayCommand(arg =>
                {
                    // Setting the path to null before SetDeviceWatermark is what removes the
                    // watermark from the device.
                    WMarkImgPath = null;
                    SetDeviceWatermark();
                }));
            }
        }
        #endregion

        #region Command of Barcode and Rename

        public ICommand CM_Rename
        {
            get
            {
                return _Rename ?? (_Rename = new RelayCommand(arg =>
                {
                    // Without a selected photo the command does nothing. The parameter, if it is a
                    // string, becomes the dialog title; any other type gives a null title.
                    var photo = SelectedPhotoItem;
                    if (photo == null)
                    {
                        return;
                    }

                    string title = arg as string;
                    var text = Path.GetFileNameWithoutExtension(photo.Filename);
                    bool canCancel = true;
                    // Runs after the dialog accepts a name. The old full path is captured before
                    // renaming so that the viewer, if it was showing that file, can be pointed at
                    // the renamed photo.
                    Action<string> action = (s) =>
                    {
                        string oldFilename = photo.Filename;
                        // Submitting the unchanged name is a no-op, so no rename or refresh
                        // happens.
                        if (s == Path.GetFileNameWithoutExtension(oldFilename)) return;
                        photo.Rename(s);
                        if (MViewer.Fullname == oldFilename)
                        {
                            ViewPhotoData(photo);
                        }
                    };
                    // An empty string means the text is acceptable. For a photo named scan01.jpg,
                    // typing "scan01" returns empty. A name rejected by VerifyFilename returns
                    // STRING_InvalidName. A valid name that VerifyRename refuses returns
                    // STRING_FileExist.
                    Func<string, string> validation = (t) =>
                    {
                        return t == Path.GetFileNameWithoutExtension(photo.Filename)
                         ? string.Empty
                         : VerifyFilename(t) ? (photo.VerifyRename(t) ? string.Empty : STRING_FileExist)
                         : STRING_InvalidName;
                    };
                    TextInputDialog.ShowDialog(title, action, validation, text, canCancel);
                }));
            }
        }

        public ICommand CM_ClearBarcodeList
        {
            get
            {
                return _ClearBarcodeList ?? (_ClearBarcodeList = new RelayCommand(arg =>
                {
                    // The previewBarcodes field is reset before the list itself is cleared.
                    previewBarcodes = null;
                    ClearBarcodeList();
                }));
            }
        }
        public ICommand CM_SelectFilePrefixDoc
        {
            get
            {
                return _SelectFilePrefixDoc ?? (_SelectFilePrefixDoc = new RelayCommand(arg =>
                {
                    // Only CSV files are offered. Cancelling keeps the previous prefix document;
                    // otherwise the path is stored and the file is loaded.
                    var fileName = OpenFileDialog("CSV|*.csv");
                    if (string.IsNullOrEmpty(fileName))
                    {
                        return;
                    }
                    else
                    {
                        filePrefixDoc = fileName;
                        OpenFilePrefixDocCsv(fileName, 3, 1);
                    }
                }));
            }
        }
        #endregion


        #region Upload File

        public ICommand CM_UploadMail
        {
            get
            {
                return _UploadMail ?? (_UploadMail = new RelayCommand(arg =>
                {
                    SendMail();
                }));
            }
        }


        public ICommand CM_UploadFTP
        {
            get
            {
                return _UploadFTP ?? (_UploadFTP = new RelayCommand(arg =>
                {
                    // This is the FTP settings window, non-modal and bound to this view model. Its
                    // Closed handler clears isFTPSet, which re-enables the command.
                    Window win = new WinFTPSet()
                    {
                        DataContext = this,
                        Owner = ParentWin
                    };
                    win.Closed += (sender, e) => { isFTPSet = false; };
                    win.Show();
                    isFTPSet = true;
                }, () => !isFTPSet));
            }
        }
        public ICommand CM_UploadSkype
        {
            get
            {
                return _UploadSkype ?? (_UploadSkype = new RelayCommand(arg =>
                {
                    SendToSkype();
                }));
            }
        }
        #endregion

        #region Merge
        public ICommand CM_SetImageMerge
        {
            get
            {
                return _SetImageMerge ?? (_SetImageMerge = new RelayCommand(arg =>
                {
                    int method = 0;
                    if (arg != null)
                    {
                        method = System.Convert.ToInt16(arg);
                    }
                    ImageMerge(method);
                }));
            }
        }

        public ICommand CM_SetBarCodeImage
        {
            get
            {
                return _SetBarCodeImage ?? (_SetBarCodeImage = new RelayCommand(arg =>
                {
                    BarCodeImage();
                }));
            }
        }

        public ICommand CM_SetMergerImage
        {
            get
            {
                return _SetMergerImage ?? (_SetMergerImage = new RelayCommand(arg =>
                {
                    MergeImage();
                }));
            }
        }

        #endregion

        #region Set Parameter
        public ICommand CM_SaveParameter
        {
            get
            {
                return _SaveParameter ?? (_SaveParameter = new RelayCommand(arg =>
                {
                    // CreateDirectory makes sure the parameter store exists and does nothing if it
                    // already does. Each subdirectory is a saved parameter set, and the window
                    // lists them by name.
                    string pathParametersData = Path.Combine(pathMain, dataName);
                    Directory.CreateDirectory(pathParametersData);
                    string[] directories = Directory.GetDirectories(pathParametersData);
                    List<string> names = new List<string>();
                    foreach (string directory in directories)
                    {
                        // The folder name is the last backslash-separated segment, so a path
                        // ending in "\Data\Night" gives "Night".
                        string[] str = directory.Split('\\');
                        string name = str[str.Count() - 1];
                        names.Add(name);
                    }
                    Window win = new WinSaveParameter(names.ToArray())
                    {
                        DataContext = this,
                        Owner = ParentWin
                    };
                    win.Closed += (sender, e) => { isSaveParameter = false; };
                    win.Show();
                    isSaveParameter = true;
                }, () => !isSaveParameter));
            }
        }

        public ICommand CM_LoadParameter
        {
            get
            {
                return _LoadParameter ?? (_LoadParameter = new RelayCommand(arg =>
                {
                    // Builds the same list of saved set names as CM_SaveParameter, here for the
                    // load window.
                    string pathParametersData = Path.Combine(pathMain, dataName);
                    Directory.CreateDirectory(pathParametersData);
                    string[] directories = Directory.GetDirectories(pathParametersData);
                    List<string> names = new List<string>();
                    foreach (string directory in directories)
                    {
                        string[] str = directory.Split('\\');
                        string name = str[str.Count() - 1];
                        names.Add(name);
                    }
                    Window win = new WinLoadParameter(names.ToArray())
                    {
                        DataContext = this,
                        Owner = ParentWin
                    };
                    win.Closed += (sender, e) => { isLoadParameter = false; };
                    win.Show();
                    isLoadParameter = true;
                }, () => !isLoadParameter));
            }
        }
        #endregion
        public ICommand CM_WhiteBalance
        {
            get
            {
                return _WhiteBalance ?? (_WhiteBalance = new RelayCommand(arg =>
                {
                    Window win = new WinWhiteBalance();
                    // When all three channels of balanceTemp are zero, the device's current white
                    // balance is read into Balance before the window opens. Otherwise the stored
                    // values are kept.
                    if (balanceTemp.red == 0 && balanceTemp.green == 0 && balanceTemp.blue == 0)
                    {
                        Balance = videoInput.GetDeviceWhiteBalance();
                    }
                    win.DataContext = this;
                    win.Owner = ParentWin;
                    // As with the other tool windows, the flag is cleared on Closed and set after
                    // Show, so only one white-balance window is open at a time.
                    win.Closed += (sender, e) => { isWhiteBalanceOpened = false; };
                    win.Show();
                    isWhiteBalanceOpened = true;
                }, () => !isWhiteBalanceOpened));
            }
        }

        public ICommand CM_FovCorrection
        {
            get
            {
                return _FovCorrection ?? (_FovCorrection = new RelayCommand(arg =>
                {
                    FovCorrection();
                }));
            }
        }

        public ICommand CM_ExportZip
        {
            get
            {
                return _ExportZip ?? (_ExportZip = new RelayCommand(arg =>
                {
                    SaveZip();
                }));
            }
        }
    }
}
