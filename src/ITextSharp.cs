/*
 * PDF writing with iTextSharp (the iTextSharp.LGPLv2.Core package): CreatePdf puts each image on a
 * page of its own.
 */
using System;
using System.IO;
using iTextSharp.text;
using iTextSharp.text.pdf;

namespace DaltaTix
{
    public static class ITextSharp
    {
        /// <summary>
        /// Writes the image files as one PDF at target, one image a page, each page sized from the
        /// image's pixels and DPI (A4 wide when it has no DPI). progress gets 0-100 after each page
        /// and completed runs at the end.
        /// </summary>
        public static void CreatePdf(string target, string[] files, Action<int> progress, Action completed)
        {
            using (FileStream stream = new FileStream(target, FileMode.Create))
            {
                Document document = new Document();
                PdfWriter.GetInstance(document, stream);
                for (int i = 0; i < files.Length; i++)
                {
                    Image image = Image.GetInstance(File.ReadAllBytes(files[i]));
                    if (image.DpiX > 0 && image.DpiY > 0)
                        image.ScaleAbsolute(image.Width * 72f / image.DpiX, image.Height * 72f / image.DpiY);
                    else
                        image.ScalePercent(PageSize.A4.Width / image.Width * 100f);
                    document.SetPageSize(new Rectangle(image.ScaledWidth, image.ScaledHeight));
                    if (i == 0)
                        document.Open();
                    else
                        document.NewPage();
                    image.SetAbsolutePosition(0, 0);
                    document.Add(image);
                    progress?.Invoke((i + 1) * 100 / files.Length);
                }
                document.Close();
            }
            completed?.Invoke();
        }
    }
}
