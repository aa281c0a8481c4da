/*
 * Barcode and QR code reading with ZXing.Net. ScanBarcode reads an image file. The instance side
 * reads a camera frame that CreateDIB has turned into a packed DIB (a BITMAPINFOHEADER, then 24-bit
 * BGR rows bottom-up), and keeps the codes it found for the Get* calls.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows;
using ZXing;

namespace DaltaTix
{
    public class BarcodeR
    {
        /// <summary>
        /// The code types GetBarcodeType hands out: the index in this list, so a QR code is 6.
        /// </summary>
        static readonly BarcodeFormat[] types =
        {
            BarcodeFormat.CODE_39, BarcodeFormat.CODE_93, BarcodeFormat.CODE_128, BarcodeFormat.CODABAR,
            BarcodeFormat.EAN_8, BarcodeFormat.EAN_13, BarcodeFormat.QR_CODE, BarcodeFormat.DATA_MATRIX,
            BarcodeFormat.PDF_417, BarcodeFormat.AZTEC, BarcodeFormat.ITF, BarcodeFormat.UPC_A,
            BarcodeFormat.UPC_E, BarcodeFormat.UPC_EAN_EXTENSION, BarcodeFormat.RSS_14,
            BarcodeFormat.RSS_EXPANDED, BarcodeFormat.MAXICODE, BarcodeFormat.MSI, BarcodeFormat.PLESSEY,
            BarcodeFormat.IMB, BarcodeFormat.PHARMA_CODE
        };
        Result[] results = new Result[0];
        int height;

        /// <summary>
        /// The text of the first code in the image file, or empty when it has none.
        /// </summary>
        public static string ScanBarcode(string file)
        {
            using (Bitmap bitmap = new Bitmap(file))
            {
                Result result = new BarcodeReader().Decode(bitmap);
                return result == null ? string.Empty : result.Text;
            }
        }

        /// <summary>
        /// Reads the codes in a DIB made by CreateDIB and returns how many it found; characterSet,
        /// when given, decodes the codes' bytes that name no encoding of their own.
        /// </summary>
        public int ScanBarcodeFromBuffer(byte[] dib, string characterSet = null)
        {
            int header = BitConverter.ToInt32(dib, 0);
            int width = BitConverter.ToInt32(dib, 4);
            height = BitConverter.ToInt32(dib, 8);
            int stride = (width * 3 + 3) & ~3;
            // ZXing takes rows top-down and unpadded.
            byte[] pixels = new byte[width * 3 * height];
            for (int y = 0; y < height; y++)
                Buffer.BlockCopy(dib, header + (height - 1 - y) * stride, pixels, y * width * 3, width * 3);
            BarcodeReaderGeneric reader = new BarcodeReaderGeneric();
            reader.Options.CharacterSet = characterSet;
            results = reader.DecodeMultiple(pixels, width, height, RGBLuminanceSource.BitmapFormat.BGR24) ?? new Result[0];
            return results.Length;
        }

        public string GetBarcodeString(int i)
        {
            return results[i].Text;
        }

        /// <summary>
        /// Where code i lies, in the DIB's bottom-up rows: Y is the row of the code's top edge
        /// counted from the bottom.
        /// </summary>
        public Rect GetBarcodePosition(int i)
        {
            double left = double.MaxValue, top = double.MaxValue, right = 0, bottom = 0;
            foreach (ResultPoint point in results[i].ResultPoints)
            {
                left = Math.Min(left, point.X);
                top = Math.Min(top, point.Y);
                right = Math.Max(right, point.X);
                bottom = Math.Max(bottom, point.Y);
            }
            return new Rect(left, height - top, right - left, bottom - top);
        }

        public int GetBarcodeType(int i)
        {
            return Array.IndexOf(types, results[i].BarcodeFormat);
        }

        public string GetBarcodeTypeName(int type)
        {
            return types[type].ToString();
        }

        /// <summary>
        /// The camera frame (rows top-down, step bytes apart, channels bytes a pixel in BGR order,
        /// or one grey byte) as a packed 24-bit DIB.
        /// </summary>
        public static byte[] CreateDIB(IntPtr buffer, int width, int height, int channels, int step)
        {
            int stride = (width * 3 + 3) & ~3;
            byte[] dib = new byte[40 + stride * height];
            // BITMAPINFOHEADER: size, width, height, planes, bits a pixel; the rest stays 0 (BI_RGB).
            BitConverter.GetBytes(40).CopyTo(dib, 0);
            BitConverter.GetBytes(width).CopyTo(dib, 4);
            BitConverter.GetBytes(height).CopyTo(dib, 8);
            BitConverter.GetBytes((short)1).CopyTo(dib, 12);
            BitConverter.GetBytes((short)24).CopyTo(dib, 14);
            byte[] row = new byte[step];
            for (int y = 0; y < height; y++)
            {
                Marshal.Copy(buffer + y * step, row, 0, step);
                int dst = 40 + (height - 1 - y) * stride;
                for (int x = 0; x < width; x++)
                    for (int c = 0; c < 3; c++)
                        dib[dst + x * 3 + c] = row[x * channels + (channels >= 3 ? c : 0)];
            }
            return dib;
        }
    }
}
