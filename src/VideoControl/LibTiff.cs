/*
 * Decodes a TIFF file into a frozen WPF bitmap using LibTiff's RGBA reader, either at its own size
 * or scaled to a target size. Both overloads read the width, height and resolution, then decode
 * into a packed int raster. They swap red and blue for Bgr32 and flip the rows, because
 * ReadRGBAImage fills the raster bottom-up. Any exception yields null.
 */
using System;
using System.Drawing.Imaging;
using System.IO.Compression;
using System.Reflection;

using Microsoft.Win32;

using DaltaTix.VideoControl;

using BitMiracle.LibTiff.Classic;

using iTextSharp.text;
using iTextSharp.text.pdf;

namespace DaltaTix.VideoControl
{
	class LibTiff
	{
		public static System.Windows.Media.Imaging.BitmapSource CreateSourceTiff(string filename)
		{
			try
			{
				using (Tiff image = Tiff.Open(filename, "r"))
				{
					FieldValue[] value = image.GetFieldDefaulted(TiffTag.IMAGEWIDTH);
					int width = value[0].ToInt();

					value = image.GetFieldDefaulted(TiffTag.IMAGELENGTH);
					int height = value[0].ToInt();

					value = image.GetFieldDefaulted(TiffTag.XRESOLUTION);
					float dpiX = value != null ? value[0].ToFloat() : 96; // no resolution tag: 96 dpi

					value = image.GetFieldDefaulted(TiffTag.YRESOLUTION);
					float dpiY = value != null ? value[0].ToFloat() : 96;

					// Read the image into the memory buffer
					int[] raster = new int[height * width];
					if (!image.ReadRGBAImage(width, height, raster))
					{
						return null;
					}

					// Create a WriteableBitmap where we can copy the pixels to
					System.Windows.Media.Imaging.WriteableBitmap bitmap = new System.Windows.Media.Imaging.WriteableBitmap(width, height, dpiX, dpiY, System.Windows.Media.PixelFormats.Bgr32, null);

					// TIFF is upside down, so we revert the scanlines in the image
					int top = 0;
					// Index of the first pixel of the last row, e.g. height 3 and width 4 gives 8.
					int bottom = (height - 1) * width;
					// Runs (height+1)/2 times so an odd middle row is still converted: for height
					// 3 the second pass has top equal to bottom, and because dummy holds the
					// original, that row ends up swapped exactly once.
					for (int line = (height + 1) / 2; line != 0; line--)
					{
						for (int i = 0; i < width; i++)
						{
							int dummy = raster[top + i];
							// Moves bits 0-7 to 16-23 and bits 16-23 to 0-7, keeps bits 8-15 and
							// drops the top byte, which Bgr32 ignores.
							raster[top + i] = ((raster[bottom + i] >> 16) & 0xff) | (raster[bottom + i] & 0xff00) | ((raster[bottom + i] << 16) & 0xff0000);
							raster[bottom + i] = ((dummy >> 16) & 0xff) | (dummy & 0xff00) | ((dummy << 16) & 0xff0000);
						}
						top += width;
						bottom -= width;
					}

					// Write the raster pixels to the WriteableBitmap
					bitmap.WritePixels(new System.Windows.Int32Rect(0, 0, width, height), raster, width * 4, 0);
					// Freezing makes the bitmap read-only so it can be used from threads other
					// than the one that created it.
					bitmap.Freeze();

					return bitmap;
				}
			}
			catch
			{
			}

			return null;
		}

		public static System.Windows.Media.Imaging.BitmapSource CreateSourceTiff(string filename, double targetWidth, double targetHeight)
		{
			try
			{
				System.Windows.Media.Imaging.TransformedBitmap scaledBitmap;
				using (Tiff image = Tiff.Open(filename, "r"))
				{
					// GetField returns null for an absent tag, so the resolution fallbacks apply;
					// a missing width makes value[0] throw, and the catch turns that into null.
					FieldValue[] value = image.GetField(TiffTag.IMAGEWIDTH);
					int width = value[0].ToInt();

					value = image.GetField(TiffTag.IMAGELENGTH);
					int height = value[0].ToInt();

					value = image.GetField(TiffTag.XRESOLUTION);
					float dpiX = value != null ? value[0].ToFloat() : 96; // no resolution tag: 96 dpi

					value = image.GetField(TiffTag.YRESOLUTION);
					float dpiY = value != null ? value[0].ToFloat() : 96;

					// Read the image into the memory buffer
					int[] raster = new int[height * width];
					if (!image.ReadRGBAImage(width, height, raster))
					{
						return null;
					}

					System.Windows.Media.Imaging.WriteableBitmap bitmap = new System.Windows.Media.Imaging.WriteableBitmap(width, height, dpiX, dpiY, System.Windows.Media.PixelFormats.Bgr32, null);

					for (int i = 0; i < width * height; i++)
					{
						int dummy = raster[i];
						raster[i] = ((dummy >> 16) & 0xff) | (dummy & 0xff00)
						 | ((dummy << 16) & 0xff0000);
					}

					// Copies raster row i into bitmap row height-i-1, so the vertical flip happens
					// here rather than in a swap loop.
					for (int i = 0; i < height; i++)
					{
						bitmap.WritePixels(new System.Windows.Int32Rect(0, height - i - 1, width, 1), raster, width * 4, width * (i));
					}

					// This runs after the pixels are written, and it keeps the scale factors below
					// from dividing by zero.
					if (width == 0 || height == 0)
					{
						return null;
					}
					// Scale factors are target over source, e.g. 800 pixels wide to 200 gives
					// 0.25.
					scaledBitmap = new System.Windows.Media.Imaging.TransformedBitmap(bitmap, new System.Windows.Media.ScaleTransform(targetWidth / width, targetHeight / height));
				}
				System.GC.Collect();

				return scaledBitmap;
			}
			catch
			{
			}

			return null;
		}

	}
}
