using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Xunit;

// App.LoadLanguage swaps the whole first dictionary for Language\{culture}.xaml, so each
// dictionary must hold every key the main window and the enhance window look up, or the program
// fails at start in that language.
public class LanguageTests
{
    [Theory]
    [InlineData("en-US")]
    [InlineData("zh-TW")]
    [InlineData("zh-CN")]
    public void Dictionary_HoldsEveryKeyTheWindowsLookUp(string culture)
    {
        string root = System.AppContext.BaseDirectory;
        while (!File.Exists(Path.Combine(root, "src", "DaltaTix.csproj")))
            root = Path.GetDirectoryName(root);
        string src = Path.Combine(root, "src");
        var used = Regex.Matches(File.ReadAllText(Path.Combine(src, "MainWindow.xaml.cs")), "FindResource\\(\"(\\w+)\"\\)")
            .Concat(Regex.Matches(File.ReadAllText(Path.Combine(src, "WinEnhance.xaml")), "StaticResource (lang\\w+)"))
            .Select(m => m.Groups[1].Value).Distinct().OrderBy(k => k);
        XNamespace x = "http://schemas.microsoft.com/winfx/2006/xaml";
        var held = XDocument.Load(Path.Combine(src, "Language", culture + ".xaml")).Root.Elements()
            .Select(e => (string)e.Attribute(x + "Key")).OrderBy(k => k);

        Assert.Equal(used, held);
    }
}
