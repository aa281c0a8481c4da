/*
 * Writes PDF files through a native library: the class holds the document pointer from
 * pdfCreateDocument, counts pages as AddPage adds them, and sends text and images either to a
 * given page or to the latest one. Both static helpers work inside a using block, so Dispose
 * closes the document even if a step throws. ExportPDF stacks text lines down the page and starts
 * a new page when a line would fall below 1 cm. ExportImagesToPDF gives each image a page sized to
 * fit it and reports progress.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;

namespace DaltaTix
{
    public class NewDoc : IDisposable
    {
        private IntPtr _docPtr;
        /// <summary>
        /// Number of AddPage calls so far; the newest page's index is this minus one.
        /// </summary>
        private int _NumOfPages;

        // NewPDF: pdfCreateDocument
        [DllImport("NewDoc.dll", CharSet = CharSet.Unicode, EntryPoint = "pdfCreateDocument")]
        static extern IntPtr pdfCreateDocument(string filename);
        // NewPDF: pdfCloseDocument
        [DllImport("NewDoc.dll", CharSet = CharSet.Unicode, EntryPoint = "pdfCloseDocument")]
        static extern void pdfCloseDocument(IntPtr doc_p);
        // NewPDF: pdfAddPage
        [DllImport("NewDoc.dll", CharSet = CharSet.Unicode, EntryPoint = "pdfAddPage")]
        static extern int pdfAddPage(IntPtr doc_p, float width_cm, float height_cm);
        // NewPDF: pdfAddText
        [DllImport("NewDoc.dll", CharSet = CharSet.Unicode, EntryPoint = "pdfAddText")]
        static extern int pdfAddText(IntPtr doc_p, int page_i, string text_sz, string font_name, int font_size, float x_cm, float y_cm, int color_bgr);
        // NewPDF: pdfAddImage
        [DllImport("NewDoc.dll", CharSet = CharSet.Unicode, EntryPoint = "pdfAddImage")]
        static extern bool pdfAddImage(IntPtr doc_p, int page_i, string file_sz, float x_cm, float y_cm, float w_cm, float h_cm);
        // NewPDF: pdfCheckImage
        [DllImport("NewDoc.dll", CharSet = CharSet.Unicode, EntryPoint = "pdfCheckImage")]
        static extern bool pdfCheckImage(IntPtr doc_p, string filename, out int pixW, out int pixH, out int pixC, out float dpiX, out float dpiY);
        
        // 建立PDF檔案
        public static void ExportPDF(string filename, string content, System.Windows.Size pSizecm, Rect padding, string fontName = "Arial")
        {
            using (NewDoc dest = new NewDoc(filename))
            {
                int fontSize = 10;
                int fontColor = 0;
                // Only "\r\n" ends a line, and blank lines are dropped, so they leave no gap.
                // Empty content still yields one blank page.
                string[] strArray = content.Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
                // Line step in cm: 1.5 × 10 × 0.035145 = 0.527175. With no padding on a 29.7 cm
                // page, the first line sits at 29.7 − 1 − 0.527175 ≈ 28.17 cm, and about 52 lines
                // fit before topY drops under 1.
                float lineHeight = 1.5f * fontSize * 0.035145f;
                // Only Rect.Empty counts as no padding and gives 1 cm margins; a zero-size Rect is
                // not empty and gives 0 cm margins.
                float left = !padding.IsEmpty ? (float)padding.Left : 1;
                float topY = !padding.IsEmpty ? (float)(pSizecm.Height - padding.Top) - lineHeight : (float)pSizecm.Height - 1 - lineHeight;

                dest.AddPage((float)pSizecm.Width, (float)pSizecm.Height);
                foreach (string data in strArray)
                {
                    // A line below the 1 cm bottom margin goes to the top of a new page.
                    if (topY < 1)
                    {
                        dest.AddPage((float)pSizecm.Width, (float)pSizecm.Height);
                        // Later pages start 1 cm below the top edge, whatever padding.Top was.
                        topY = (float)pSizecm.Height - 1 - lineHeight;
                    }
                    dest.AddText(data, fontName, fontSize, left, topY, fontColor);
                    topY-= lineHeight;
                }
            }
        }
        // 多圖合併到同一PDF檔案，progress: 0-100
        public static void ExportImagesToPDF(string[] files, string filename, Action<int> progress, Action completed)
        {
            using (NewDoc dest = new NewDoc(filename))
            {
                int index = 0;
                foreach (string file in files)
                {
                    dest.AddImagePage(file);
                    index++;
                    if (progress != null)
                    {
                        // Done count over total, truncated: three files report 33, 66, then 100.
                        // An empty array reports nothing.
                        progress((int)(100d * index / files.Length));
                    }
                }
            }
            // Runs only after the using block has closed the document, so the file is finished
            // when the callback fires.
            if (completed != null)
            {
                completed();
            }
        }

        // New a NewDoc project
        public NewDoc(string filename)
        {
            _docPtr = pdfCreateDocument(filename);
        }
        public void AddImagePage(string filename)
        {
            int pixW, pixH, pixC;
            float dpiX, dpiY;
            float sizeW = 21, sizeH = 29.7f; // cm
            pdfCheckImage(_docPtr, filename, out pixW, out pixH, out pixC, out dpiX, out dpiY);
            // An image with neither width nor height gets no page.
            if (pixW <= 0 && pixH <= 0) return;
            if (dpiX > 0 && dpiY > 0)
            {
                // The page matches the print size: 2480 px at 300 dpi gives 2.54 × 2480 / 300 ≈
                // 21.0 cm.
                sizeW = 2.54f * pixW / dpiX; // cm
                sizeH = 2.54f * pixH / dpiY; // cm
            }
            else
            {
                // Without DPI the page stays 21 cm wide and keeps the pixel aspect ratio: 1000 ×
                // 1500 px gives 31.5 cm tall.
                sizeH = sizeW * pixH / pixW; // cm
            }
            AddPage(sizeW, sizeH);
            AddImage(filename, 0, 0, sizeW, sizeH);
        }
        public void AddPage(float w_cm, float h_cm)
        {
            pdfAddPage(_docPtr, w_cm, h_cm);
            // Counted whether or not the native call succeeded.
            _NumOfPages++;
        }
        public void AddImage(string filename, float x_cm, float y_cm, float w_cm, float h_cm)
        {
            // Before any AddPage there is no page to target, so the call is dropped; AddText does
            // the same.
            if (_NumOfPages <= 0) return;
            AddImage(_NumOfPages - 1, filename, x_cm, y_cm, w_cm, h_cm);
        }
        public void AddImage(int index, string filename, float x_cm, float y_cm, float w_cm, float h_cm)
        {
            pdfAddImage(_docPtr, index, filename, x_cm, y_cm, w_cm, h_cm);
        }
        public void AddText(string text_sz, string font_name, int font_size, float x_cm, float y_cm, int color_bgr)
        {
            if (_NumOfPages <= 0) return;
            AddText(_NumOfPages - 1, text_sz, font_name, font_size, x_cm, y_cm, color_bgr);
        }
        public void AddText(int page_i, string text_sz, string font_name, int font_size, float x_cm, float y_cm, int color_bgr)
        {
            pdfAddText(_docPtr, page_i, text_sz, font_name, font_size, x_cm, y_cm, color_bgr);
        }
        // Dispose the NewDoc project
        public void Dispose()
        {
            pdfCloseDocument(_docPtr);
        }
    }
}
