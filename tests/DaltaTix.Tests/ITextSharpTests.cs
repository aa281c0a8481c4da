using System.Collections.Generic;
using System.IO;
using DaltaTix;
using iTextSharp.text.pdf;
using SkiaSharp;
using Xunit;

public class ITextSharpTests
{
    [Fact]
    public void CreatePdf_TwoImages_GiveTwoPages_ReportingProgressToTheEnd()
    {
        var files = new List<string>();
        foreach (var size in new[] { 300, 200 })
        {
            using var bitmap = new SKBitmap(size, 100);
            bitmap.Erase(SKColors.Teal);
            // A name with "%41" in it is a plain file name, not an escaped "A".
            string file = Path.GetTempFileName() + "%41.png";
            File.WriteAllBytes(file, bitmap.Encode(SKEncodedImageFormat.Png, 100).ToArray());
            files.Add(file);
        }
        string target = Path.GetTempFileName() + ".pdf";
        var progress = new List<int>();
        bool completed = false;

        ITextSharp.CreatePdf(target, files.ToArray(), progress.Add, () => completed = true);

        var reader = new PdfReader(target);
        Assert.Equal(2, reader.NumberOfPages);
        // No DPI in these images: each page is A4 wide, its height in the image's proportion.
        Assert.Equal(595f / 3, reader.GetPageSize(1).Height, 0);
        Assert.Equal(595f / 2, reader.GetPageSize(2).Height, 0);
        Assert.Equal(new[] { 50, 100 }, progress);
        Assert.True(completed);
    }
}
