/*
 * Checks the engine's static helpers on their own: mounter description lookup, parser plugin
 * priority and category lookup, JSON config loading, the localized enum converter and resource
 * progress arithmetic. Only the category test touches shared state, by setting
 * ParserPluginSortHelper.CasePath.
 */
using System.ComponentModel;
using System.IO;
using AnalyzeUI.Engine.Helpers;
using AnalyzeUI.Engine.Models;
using AnalyzeUI.Engine.Models.Data;
using AnalyzeUI.Engine.Models.Data.FileSystem;
using Xunit;

namespace AnalyzeUI.Engine.Tests;

public class HelperTests
{
    [Fact]
    public void MounterDescriptionsComeFromThePlatformAndKey()
    {
        var android = MounterHelper.GetDescription("Android", "AndroidFolder");
        Assert.Equal("安卓文件夹", android.ExtractTitle);
        Assert.NotEmpty(android.Example);

        var ios = MounterHelper.GetDescription("iOS", "iTunesBackup");
        Assert.Equal("iTunes 备份", ios.ExtractTitle);
        Assert.Empty(ios.Example);

        // The Cloud platform has its own text for AppleZip, apart from the iOS one.
        Assert.Equal("iCloud 数据 ZIP", MounterHelper.GetDescription("Cloud", "AppleZip").ExtractTitle);
        // A known platform with an unknown key gets a fallback title. An unknown platform gets an
        // empty title and an empty description.
        Assert.Equal("自动识别", MounterHelper.GetDescription("Android", "NoSuchMounter").ExtractTitle);

        var unknown = MounterHelper.GetDescription("Symbian", "AndroidFolder");
        Assert.Equal(string.Empty, unknown.ExtractTitle);
        Assert.Equal(string.Empty, unknown.Description);
    }

    /// <summary>
    /// The expected values read as category rank times 1000 plus app rank. IM is 10001 and QQ2
    /// ranks 4, which gives 10001004. App names match without case (qq ranks like QQ), and an
    /// unlisted app ranks 999. The AppCategory_ prefix is accepted, and Browser and NoSuchCategory
    /// both rank 99999.
    /// </summary>
    [Theory]
    [InlineData("Base", "微信", 10000001)]
    [InlineData("IM", "QQ2", 10001004)]
    [InlineData("AppCategory_IntlIM", "微信2", 10002002)]
    [InlineData("IM", "qq", 10001003)]
    [InlineData("IM", "微信0", 10001999)]
    [InlineData("Browser", "QQ", 99999003)]
    [InlineData("NoSuchCategory", "Chrome", 99999999)]
    public void PriorityOrdersCategoryThenNamedApps(string category, string app, int expected)
    {
        Assert.Equal(expected, ParserPluginSortHelper.GetPriorityByString(category, app));
    }

    [Fact]
    public void CategoryByPluginKeyReadsTheSavedPluginListInReaderMode()
    {
        var folder = Directory.CreateTempSubdirectory().FullName;
        JsonConfigHelper.Save(new System.Collections.Generic.List<SearchParserPlugin>
        {
            new SearchParserPlugin("微信", "1.0", "Android", "com.wechat", "IM")
        }, Path.Combine(folder, "ParserPlugins.json"));
        // CasePath is static, so this folder stays set for any later test in the same process. The
        // helper reads ParserPlugins.json from it.
        ParserPluginSortHelper.CasePath = folder;

        Assert.Equal("AppCategory_IM", ParserPluginSortHelper.GetCategoryByPluginKey("com.wechat", true));
        // An unknown key still gets the prefix, with nothing after it.
        Assert.Equal("AppCategory_", ParserPluginSortHelper.GetCategoryByPluginKey("com.unknown", true));
    }

    [Fact]
    public void JsonConfigLoadGivesANewObjectForAMissingOrBrokenFile()
    {
        var folder = Directory.CreateTempSubdirectory().FullName;
        var broken = Path.Combine(folder, "broken.json");
        File.WriteAllText(broken, "{ not json");

        // A missing file and malformed JSON both give a new empty object instead of an exception.
        Assert.Empty(JsonConfigHelper.Load<System.Collections.Generic.List<string>>(Path.Combine(folder, "missing.json")));
        Assert.Empty(JsonConfigHelper.Load<System.Collections.Generic.List<string>>(broken));
    }

    [Fact]
    public void SnapshotStatusShowsItsLocalizedText()
    {
        // The enum's type converter supplies the localized display text for each value.
        var converter = TypeDescriptor.GetConverter(typeof(NodeSnapshotStatus));
        Assert.Equal("已缓存", converter.ConvertToString(NodeSnapshotStatus.Cached));
        Assert.Equal("未快照", converter.ConvertToString(NodeSnapshotStatus.NotSnapshot));
    }

    [Fact]
    public void ResourceProgressIsValueOverMaxUntilItEnds()
    {
        var info = new ResourceProgressInfo { Value = 3, MaxValue = 4 };
        Assert.Equal(0.75, info.Progress);
        // A zero maximum gives 0 instead of dividing by zero.
        info.MaxValue = 0;
        Assert.Equal(0, info.Progress);
        // Once the status is Failed, the progress reads as complete (1), whatever Value and
        // MaxValue hold.
        info.Status = ProgressStatus.Failed;
        Assert.Equal(1, info.Progress);
    }
}
