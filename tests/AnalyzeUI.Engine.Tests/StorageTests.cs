/*
 * Writes storage JSON files into a temporary package and reads them back through DataSource. It
 * also checks how SnapshotHelper reports a missing, wrongly versioned or valid Snapshot.json.
 * Source columns are stored as base64 blobs built by Blob, and the DataSource converters turn them
 * back into source objects.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using AnalyzeUI.Engine.Helpers;
using AnalyzeUI.Engine.Models.Data.FileSystem;
using AnalyzeUI.Engine.Models.Data.Sources;
using Newtonsoft.Json.Linq;
using Xunit;

namespace AnalyzeUI.Engine.Tests;

public class StorageTests
{
    private static string Blob(Action<BinaryWriter> write)
    {
        using var stream = new MemoryStream();
        // Disposing the writer before ToArray flushes every write. It also closes the stream, but
        // MemoryStream.ToArray still works on a closed stream. Strings go in with a length prefix,
        // encoded as UTF-8.
        using (var writer = new BinaryWriter(stream, Encoding.UTF8))
        {
            write(writer);
        }
        return Convert.ToBase64String(stream.ToArray());
    }

    /// <summary>
    /// Writes Storage/{parserKey}/{sourceApp}.json with one Message table.
    /// </summary>
    private static void WriteStorage(string package, string parserKey, string sourceApp, string userApp, JObject rows)
    {
        // Storage files are grouped by parser key and named after the source app. DataSource
        // reports that file name as the record's SourceApp, while UserData.SourceApp goes to the
        // decoded source nodes.
        var file = Path.Combine(package, "Storage", parserKey, sourceApp + ".json");
        Directory.CreateDirectory(Path.GetDirectoryName(file));
        // Columns map each column to a .NET type name, and Rows map row ids to their values.
        File.WriteAllText(file, new JObject
        {
            ["UserData"] = new JObject { ["SourceApp"] = userApp, ["Icon"] = null },
            ["Tables"] = new JObject
            {
                ["Message"] = new JObject
                {
                    ["Columns"] = new JObject { ["Content"] = "System.String", ["Deleted"] = "System.Boolean", ["Source"] = "AnalyzeKit.Models.Sources.SourceFile" },
                    ["Rows"] = rows
                }
            }
        }.ToString());
    }

    [Fact]
    public void DataSourceReadsItsGroupsThroughTheConverters()
    {
        var package = Directory.CreateTempSubdirectory().FullName;
        // Source kind 0 holding a network node (kind 1), and source kind 1 (a table) holding one.
        var network = Blob(w => { w.Write(0); w.Write(1); w.Write("https://example.org/a"); });
        var database = Blob(w => { w.Write(1); w.Write("messages"); w.Write(1); w.Write("https://example.org/db"); });
        // Row 3 is never requested, so it must not appear in the results.
        WriteStorage(package, "wechat", "微信", "WeChat user", new JObject
        {
            ["1"] = new JObject { ["Content"] = "hi", ["Deleted"] = false, ["Source"] = network },
            ["2"] = new JObject { ["Content"] = "gone", ["Deleted"] = true, ["Source"] = network },
            ["3"] = new JObject { ["Content"] = "not asked", ["Deleted"] = false, ["Source"] = network },
        });
        WriteStorage(package, "qq", "QQ", "QQ user", new JObject
        {
            ["1"] = new JObject { ["Content"] = "hello", ["Deleted"] = false, ["Source"] = database },
        });

        using var source = new DataSource(package);
        source.AddGroup(null, "wechat", "微信", "Message", new List<int> { 1, 2 });
        source.AddGroup(null, "qq", "QQ", "Message", new List<int> { 1 });
        // Row 2 of wechat is added a second time, and the count of 3 below shows the repeat is
        // merged. The qq row 1 stays apart from the wechat row 1.
        source.AddGroup(null, "wechat", "微信", "Message", new List<int> { 2 });

        Assert.Equal(3, source.FetchCount());
        var all = source.GetAll();
        // Index numbers the returned records from 1 rather than using row ids, since both files
        // have a row 1. The records are then keyed by content and compared in sorted order.
        Assert.Equal(new[] { 1, 2, 3 }, all.Select(d => d.Index));
        var records = all.ToDictionary(d => (string)((Dictionary<string, object>)d.Obj)["Content"]);
        Assert.Equal(new[] { "gone", "hello", "hi" }, records.Keys.OrderBy(k => k, StringComparer.Ordinal));

        var hi = (Dictionary<string, object>)records["hi"].Obj;
        // The record takes its SourceApp from the file name, but the decoded node takes its
        // SourceApp from UserData.
        Assert.Equal("微信", records["hi"].SourceApp);
        var node = Assert.IsType<NetworkNode>(Assert.IsType<SourceFile>(hi["Source"]).Node);
        Assert.Equal("WeChat user", node.SourceApp);
        Assert.Equal("https://example.org/a", node.AbsolutePath);

        var hello = (Dictionary<string, object>)records["hello"].Obj;
        // The table blob decodes to a SourceDatabase whose inner node is the network node written
        // after the table name.
        var db = Assert.IsType<SourceDatabase>(hello["Source"]);
        Assert.Equal("messages", db.Table);
        Assert.Equal("QQ user", ((NetworkNode)db.Node).SourceApp);

        // Leaving out deleted data drops gone, the only requested row with Deleted set to true.
        var kept = source.GetAll(containsDeleteData: false);
        Assert.Equal(new[] { "hello", "hi" }, kept.Select(d => (string)((Dictionary<string, object>)d.Obj)["Content"]).OrderBy(k => k, StringComparer.Ordinal));
    }

    [Fact]
    public async Task CheckSnapshotTellsMissingWrongVersionAndGood()
    {
        var package = Directory.CreateTempSubdirectory().FullName;
        // A missing Snapshot.json gives a non-empty error message.
        Assert.NotEqual(string.Empty, await SnapshotHelper.CheckSnapshotAsync(package));

        var file = Path.Combine(package, "Snapshot.json");
        File.WriteAllText(file, "{ \"Version\": 2, \"Items\": [] }");
        // Version 2 is rejected with a message that mentions the version.
        Assert.Contains("version", await SnapshotHelper.CheckSnapshotAsync(package), StringComparison.OrdinalIgnoreCase);

        File.WriteAllText(file, "{ \"Version\": 1, \"Items\": [ { \"Key\": \"wechat\", \"Ids\": [1] } ] }");
        // An empty string means the snapshot passed the check.
        Assert.Equal(string.Empty, await SnapshotHelper.CheckSnapshotAsync(package));
    }
}
