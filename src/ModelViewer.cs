/*
 * Holds the state behind the image viewer: the current image and its path, display strings derived
 * from them, zoom, and the recognition flags, counts and ID results. The derived properties are
 * computed on every read and never stored, so the ImgSrc and Fullname setters raise change
 * notifications for each property that depends on them. Recognition results pass outward through
 * delegate fields that the owner assigns; a result setter does nothing, not even update its count,
 * while its delegate is null. SetImage and ClearContent reset the previous state first, and
 * ExportIdResult writes DataIDlist as "Field:Value" lines.
 */
using System;
using System.Windows;
using System.Windows.Media.Imaging;

namespace DaltaTix
{
    public class ModelViewer : ViewModelBase
    {
        /// <summary>
        /// Reads the file length from disk on each get and returns "-" when there is no path or the
        /// file is gone. Values below 1024 KB stay in KB; for example 1,572,864 bytes / 1024 = 1536
        /// KB, which is at least 1024, so it becomes 1.50MB, while 500 bytes gives 0.49KB.
        /// </summary>
        public string FileSize
        {
            get
            {
                if (string.IsNullOrEmpty(_Fullname) || !System.IO.File.Exists(_Fullname))
                {
                    return "-";
                }
                System.IO.FileInfo f = new System.IO.FileInfo(_Fullname);
                string unit = "KB";
                Double size = (double)f.Length / 1024;
                if (size >= 1024)
                {
                    size /= 1024;
                    unit = "MB";
                }
                return string.Format("{0:0.00}{1}", size, unit);

            }
        }
        private string _Fullname;
        public string Fullname
        {
            get { return _Fullname; }
            // FileSize depends on this path, so its notification is raised here as well.
            set
            {
                _Fullname = value;
                OnPropertyChanged("Fullname");
                OnPropertyChanged("FileSize");
            }
        }

        private string _NumBarcode;
        private string _NumQRcode;
        public string NumBarcode
        {
            get { return _NumBarcode; }
            set { _NumBarcode = value; OnPropertyChanged("NumBarcode"); }
        }
        public string NumQRcode
        {
            get { return _NumQRcode; }
            set { _NumQRcode = value; OnPropertyChanged("NumQRcode"); }
        }

        private double _ZoomValue = 1;
        public double ZoomValue
        {
            get { return _ZoomValue; }
            set
            {
                _ZoomValue = value;
                OnPropertyChanged("ZoomValue");
            }
        }
        private double _ImgScale = 1;
        public double ImgScale
        {
            get { return _ImgScale; }
            set
            {
                _ImgScale = value;
                OnPropertyChanged("ImgScale");
            }
        }
        private BitmapSource _ImgSrc;
        /// <summary>
        /// Every property derived from the image is notified here; a new image-based property needs
        /// its name added to this list or bindings to it will not refresh.
        /// </summary>
        public BitmapSource ImgSrc
        {
            set
            {
                _ImgSrc = value;
                OnPropertyChanged("ImgSrc");
                OnPropertyChanged("ImgHeight");
                OnPropertyChanged("ImgWidth");
                OnPropertyChanged("dpiX");
                OnPropertyChanged("dpiY");
                OnPropertyChanged("StrDpiX");
                OnPropertyChanged("Resolution");
            }
            get { return _ImgSrc; }
        }

        /// <summary>
        /// These values are pixel counts and DPI taken from the bitmap, and each is 0 when no image
        /// is set.
        /// </summary>
        public double ImgHeight { get { return _ImgSrc == null ? 0 : _ImgSrc.PixelHeight; } }
        public double ImgWidth { get { return _ImgSrc == null ? 0 : _ImgSrc.PixelWidth; } }
        public double dpiX { get { return _ImgSrc == null ? 0 : _ImgSrc.DpiX; } }
        public double dpiY { get { return _ImgSrc == null ? 0 : _ImgSrc.DpiY; } }
        public string StrDpiX
        {
            get
            {
                // The negated comparison also catches 0 (no image) and NaN. A value such as 299.7
                // is rounded to "300".
                if (!(dpiX > 0.01))
                {
                    return "-";
                }
                return string.Format("{0:0}", dpiX);
            }
        }
        public string Resolution
        {
            get
            {
                if (_ImgSrc != null)
                    return string.Format("{0}x{1}", ImgWidth, ImgHeight);
                return "-";
            }
        }
        private Rect _OcrRect;
        /// <summary>
        /// Rect.Scale multiplies position and size, so pixels / dpi gives inches and × 2.54 gives
        /// centimetres; a 300-pixel-wide rectangle at 300 dpi becomes 2.54 cm wide. An empty
        /// rectangle is returned unchanged.
        /// </summary>
        public Rect OcrRectCm
        {
            get
            {
                if (_OcrRect.IsEmpty)
                {
                    return _OcrRect;
                }
                var rect = _OcrRect;
                rect.Scale(2.54 / dpiX, 2.54 / dpiY);
                return rect;
            }
        }
        public void ClearContent()
        {
            ClearPicture();
            DisableResult();
        }

        /// <summary>
        /// Optional callback that returns the zoom for a newly loaded image. SetImage calls it only
        /// after ImgSrc is assigned, so anything it reads from this model already reflects the new
        /// image.
        /// </summary>
        public Func<double> FitZoom;

        /// <summary>
        /// A null image leaves the model cleared, with an empty name and the zoom untouched.
        /// Fullname is set last, which refreshes FileSize for the new file.
        /// </summary>
        public void SetImage(BitmapSource bImage, string filename)
        {
            ClearPicture();
            if (bImage == null)
            {
                return;
            }
            ImgSrc = bImage;
            if (FitZoom != null)
            {
                ZoomValue = FitZoom();
            }
            Fullname = filename;

        }
        public void ClearPicture()
        {
            ImgSrc = null;
            Fullname = string.Empty;
        }

        private int recogPageIndex;
        private bool hasResult;
        public ViewModel.DataID[] DataIDlist
        {
            get { return dataIDlist; }
            set { dataIDlist = value; OnPropertyChanged("DataIDlist"); }
        }
        public bool HasResult
        {
            get { return hasResult; }
            set
            {
                hasResult = value;
                OnPropertyChanged("HasResult");
            }
        }
        public bool HasBarcode
        {
            // hasRecog slots are fixed: 0 barcode, 1 OCR, 2 ID, 3 MICR.
            get { return hasRecog[0]; }
            set { hasRecog[0] = value; OnPropertyChanged("HasBarcode"); }
        }
        public bool HasOcr
        {
            get { return hasRecog[1]; }
            set { hasRecog[1] = value; OnPropertyChanged("HasOcr"); }
        }
        public bool HasId
        {
            get { return hasRecog[2]; }
            set { hasRecog[2] = value; OnPropertyChanged("HasId"); }
        }
        public bool HasMicr
        {
            get { return hasRecog[3]; }
            set { hasRecog[3] = value; OnPropertyChanged("HasMicr"); }
        }

        public string MicrResult
        {
            get { return micrResult; }
            set { micrResult = value; OnPropertyChanged("MicrResult"); }
        }

        public int RecogPageIndex
        {
            get { return recogPageIndex; }
            set { recogPageIndex = value; OnPropertyChanged("RecogPageIndex"); }
        }

        public Action<string[]> OnSetBarcode;
        public Action<string[]> OnSetQRCode;
        public Action<string> OnSetOcr;
        public Action<object> OnClearResult;
        bool[] hasRecog = new bool[4];
        string micrResult = "";
        /// <summary>
        /// The count is updated only when a handler is attached, and in that case results must not
        /// be null because its Length is read.
        /// </summary>
        public void SetBarcodeResult(string[] results)
        {
            if (OnSetBarcode != null)
            {
                OnSetBarcode(results);
                NumBarcode = results.Length.ToString();
            }
        }
        public void SetQRcodeResult(string[] results)
        {
            if (OnSetQRCode != null)
            {
                OnSetQRCode(results);
                NumQRcode = results.Length.ToString();
            }
        }
        /// <summary>
        /// The rectangle is kept only when a handler is attached; OcrRectCm converts it on read.
        /// </summary>
        public void SetOcrResult(string result, Rect rect)
        {
            if (OnSetOcr != null)
            {
                OnSetOcr(result);
                _OcrRect = rect;
            }
        }
        /// <summary>
        /// This is a full reset. It clears the flags and the ID list, notifies the owner with null,
        /// empties the OCR rectangle and resets both counts to "0".
        /// </summary>
        public void DisableResult()
        {
            HasResult = false;
            ClearResult();
            if (OnClearResult != null)
                OnClearResult(null);
            _OcrRect = Rect.Empty;
            NumBarcode = "0";
            NumQRcode = "0";
        }
        /// <summary>
        /// Resets only the four flags and the ID list; the counts and the OCR rectangle are kept.
        /// </summary>
        public void ClearResult()
        {
            HasBarcode = false;
            HasOcr = false;
            HasId = false;
            HasMicr = false;
            DataIDlist = null;
        }
        ViewModel.DataID[] dataIDlist;
        /// <summary>
        /// The string switch is case-sensitive, so only a lowercase ".doc" gets RTF and any other
        /// extension gets plain text. dataIDlist must be non-null, and ClearResult sets it to null.
        /// File.Create overwrites an existing file.
        /// </summary>
        public void ExportIdResult(string filename)
        {
            string ext = System.IO.Path.GetExtension(filename);
            switch (ext)
            {
                case ".doc":
                    System.Windows.Documents.FlowDocument document = new System.Windows.Documents.FlowDocument();
                    System.Windows.Documents.Paragraph paragraph = new System.Windows.Documents.Paragraph();
                    // Each entry becomes a run followed by a line break inside a single paragraph,
                    // which TextRange then saves as RTF.
                    foreach (var item in dataIDlist)
                    {
                        var run = new System.Windows.Documents.Run(string.Format("{0}:{1}", item.Field, item.Value));
                        paragraph.Inlines.Add(run);
                        paragraph.Inlines.Add(new System.Windows.Documents.LineBreak());
                    }
                    document.Blocks.Add(paragraph);
                    using (System.IO.FileStream fileStream = System.IO.File.Create(filename))
                    {
                        System.Windows.Documents.TextRange range = new System.Windows.Documents.TextRange(document.ContentStart, document.ContentEnd);
                        range.Save(fileStream, System.Windows.DataFormats.Rtf);
                    }
                    break;
                default:
                    System.Text.StringBuilder sb = new System.Text.StringBuilder();
                    foreach (var item in dataIDlist)
                    {
                        sb.AppendLine(string.Format("{0}:{1}", item.Field, item.Value));
                    }
                    System.IO.File.WriteAllText(filename, sb.ToString());
                    break;
            }
        }
    }
}
