// Stand-in for ImageMagick's convert.exe, which the program runs beside its exe to save in the
// formats it can't write itself (JP2, PCX, TGA, PPM, RAW as TIFF). It takes only the command line
// that ViewModel.ImageMagickConvert builds, "src [-quality N] dst", and hands the work on to
// Magick.NET (ImageMagick itself): the output format follows dst's extension.
using System;
using ImageMagick;

namespace ImageConvert
{
    static class Program
    {
        static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: convert src [-quality N] dst");
                return 1;
            }
            using (var image = new MagickImage(args[0]))
            {
                int quality = Array.IndexOf(args, "-quality");
                if (quality >= 0 && quality + 1 < args.Length)
                    image.Quality = uint.Parse(args[quality + 1]);
                image.Write(args[args.Length - 1]);
            }
            return 0;
        }
    }
}
