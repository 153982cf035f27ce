/*
 * Runs each engine job end to end against a shared EngineFixture whose context already has the
 * sample folder mounted and parsed. The jobs covered are plugin lists, mounting, restore, parsing
 * into the data tree, file system listing and export, resources, functions, search, snapshots,
 * closing and labels. Tests that need a separate context open one through fixture.OpenAsync, which
 * returns the context together with its client; the other tests read or extend the shared context.
 * xUnit runs the tests of one class one after another but in no set order, so a test that changes
 * global state, such as the culture or Manager.IsOpenView, sets it back itself.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;
using AnalyzeKit.Factory.Search;
using AnalyzeUI.Engine.Helpers;
using AnalyzeUI.Engine.Models;
using AnalyzeUI.Engine.Models.Data;
using AnalyzeUI.Engine.Models.Data.FileSystem;
using AnalyzeUI.Engine.Models.Data.Sources;
using AnalyzeUI.Engine.Views;
using Grpc.Core;
using LUE;
using LUE.Localization;
using Newtonsoft.Json.Linq;
using Xunit;

namespace AnalyzeUI.Engine.Tests;

/// <summary>
/// One test per job, through EngineService, EngineContextManager and the client's funcs against
/// the engine stand-in.
/// </summary>
public class JobTests : IClassFixture<EngineFixture>
{
    /// <summary>
    /// xUnit creates the fixture once for the whole class and passes it to each test instance.
    /// </summary>
    private readonly EngineFixture fixture;
    private EngineContext Context => fixture.Context;
    private Funcs.EngineFuncs Funcs => fixture.Client.Funcs;

    public JobTests(EngineFixture fixture)
    {
        this.fixture = fixture;
    }

    [Fact]
    public void PluginListsSplitDataFileParsersAndLinkDependencies()
    {
        var service = fixture.Service;
        // Mounter keys come back in no set order, hence the ordinal sort. Parser plugins keep
        // WeChat before QQ. The DataFile parser appears only among the data file parsers.
        Assert.Equal(new[] { "AndroidFolder", "AndroidZip" }, service.MounterPlugins.Select(x => x.Key).OrderBy(x => x, StringComparer.Ordinal));
        Assert.Equal(new[] { "WeChat", "QQ" }, service.ParserPlugins.Select(x => x.Key));
        Assert.Equal("DataFile", Assert.Single(service.DataFileParserPlugins).Key);
        // QQ's one dependency is the same WeChat plugin object, while WeChat has no dependencies.
        Assert.Same(service.ParserPlugins[0], Assert.Single(service.ParserPlugins[1].Dependencies));
        Assert.Empty(service.ParserPlugins[0].Dependencies);
    }

    [Fact]
    public void MountedFolderReportsItsIndexFilesAndProgress()
    {
        var result = Assert.Single(Context.MountContext.MountResultInfos);
        // The sample folder is mount index 0, with 5 files and no error. Its single progress entry
        // has finished at 1.0, and the file system tree shows it as one Android node with the same
        // total.
        Assert.Equal(("AndroidFolder", 0, 5, false), (result.MounterKey, result.Index, result.Total, result.IsError));
        Assert.Equal(new[] { 0 }, Context.MountContext.GetFsIndexes());
        var progress = Assert.Single(Context.MountContext.Progresses);
        Assert.Equal((ProgressStatus.Successful, 1.0), (progress.Status, progress.Progress));
        var node = Assert.Single(Context.DataContext.FindFilesystemNode().Nodes);
        Assert.Equal(("Android", 5, false), (node.Header, node.Total, node.Loading.IsError));
        // The fixture's hook has been told that this context was mounted.
        Assert.Contains(Context, fixture.Hook.Mounted);
    }

    [Fact]
    public async Task EncryptedZipAsksThroughTheDialogAndAMissingFolderFails()
    {
        // A separate context keeps these three mount results apart from the shared mount.
        var (context, client) = await fixture.OpenAsync("mounts");
        var mounter = client.Funcs.MounterFuncs;

        // This run is not awaited yet, because it waits for the dialog's answer. Closing the
        // dialog is what lets it finish as cancelled.
        var cancelled = mounter.RunAsync(new EngineMountData("AndroidZip", fixture.Zip));
        var first = await DialogAsync(null);
        Assert.Contains("locked.zip", first.Path);
        first.Close();
        await cancelled;

        var unlocked = mounter.RunAsync(new EngineMountData("AndroidZip", fixture.Zip));
        // Passing the first model makes the wait skip it if it is still in the host, so the new
        // prompt is the one answered.
        var second = await DialogAsync(first);
        second.Password = "secret";
        second.OkCommand.Execute(null);
        await unlocked;

        // A folder that does not exist gives the third result.
        await mounter.RunAsync(new EngineMountData("AndroidFolder", Path.Combine(fixture.Root, "missing")));

        var results = context.MountContext.MountResultInfos;
        // The three runs give error, success, error, but only two progress entries exist, one
        // successful and one failed. The unlocked zip counts 1 file, the failed folder gets index
        // -1, the dialog host is empty again, and the hook is still called.
        Assert.Equal(new[] { true, false, true }, results.Select(x => x.IsError));
        Assert.Contains("cancelled", results[0].Message);
        Assert.Equal(new[] { ProgressStatus.Successful, ProgressStatus.Failed }, context.MountContext.Progresses.Select(x => x.Status));
        Assert.Equal(1, results[1].Total);
        Assert.Equal(-1, results[2].Index);
        Assert.Null(fixture.Manager.DialogHost.Content);
        Assert.Contains(context, fixture.Hook.Mounted);
    }

    [Fact]
    public async Task RestoreRegistersSnapshotMountsAndCallsTheHook()
    {
        // This context is opened on the shared package, and restoring registers its mount from the
        // snapshot with key Snapshot@ and path Android. The index and file count match the live
        // mount.
        var (restored, client) = await fixture.OpenAsync("restored", true, Context.PackagePath);
        await client.Funcs.MounterFuncs.RestoreAsync();

        var result = Assert.Single(restored.MountContext.MountResultInfos);
        Assert.Equal(("Snapshot@", "Android", 0, 5, false), (result.MounterKey, result.Path, result.Index, result.Total, result.IsError));
        Assert.Contains(restored, fixture.Hook.Mounted);

        // With no package given there is nothing to restore, yet the hook is still called.
        var (empty, emptyClient) = await fixture.OpenAsync("empty", true);
        await emptyClient.Funcs.MounterFuncs.RestoreAsync();
        Assert.Empty(empty.MountContext.MountResultInfos);
        Assert.Contains(empty, fixture.Hook.Mounted);
    }

    [Fact]
    public async Task ParsingBuildsTheTreeWithRecordsAndASecondRunWaits()
    {
        var root = Context.DataContext.RootNode;
        // IM counts 3 records with 1 recovered. WeChat's single message node holds 2 of them, with
        // 1 recovered.
        var im = Child(Child(root, DataNodeType.AppCategory), DataNodeType.AppCategory_IM);
        Assert.Equal(("即时通讯", 3, 1), (im.Header, im.Total, im.TotalRecovery));
        Assert.Equal(new[] { "微信", "QQ" }, im.Nodes.Select(x => x.Header));
        var messages = Assert.Single(im.Nodes.First().Nodes);
        Assert.Equal(("消息", 2, 1, DataNodeType.Json), (messages.Header, messages.Total, messages.TotalRecovery, messages.View.Type));
        var records = Assert.Single(Child(root, DataNodeType.Category).Nodes);
        Assert.Equal(("记录", 1), (records.Header, records.Total));
        // The root's 9 matches 3 from IM, plus 1 from the records category, plus the 5 files of
        // the mounted Android node.
        Assert.Equal((9, 1), (root.Total, root.TotalRecovery));

        // Each data node keeps its DataSource in its context under the DataSource key. GetAll
        // includes deleted rows, while containsDeleteData false keeps only the first message.
        var source = messages.Context.Get<DataSource>("DataSource");
        var all = source.GetAll();
        Assert.Equal(new[] { "晚上一起吃饭吗？", "这条消息已被删除" }, all.Select(x => Record(x)["Content"]));
        Assert.Equal("2026-12-01T18:20:00", Record(all[0])["Time"]);
        // A record's Source column resolves to the mounted file node it was read from.
        var file = Assert.IsType<FileSystemNode>(Assert.IsType<SourceFile>(Record(all[0])["Source"]).Node);
        Assert.Equal("/apps/wechat/messages.json", file.AbsolutePath);
        Assert.Equal("晚上一起吃饭吗？", Record(Assert.Single(source.GetAll(containsDeleteData: false)))["Content"]);

        // A second QQ run on the already parsed context still returns and ends as Successful.
        await Funcs.ParserFuncs.RunAsync(new[] { "QQ" });
        Assert.Equal(ProgressStatus.Successful, Context.AnalyzeContext.Progresses.FindProgressInfo("QQ").Status);
    }

    [Fact]
    public async Task FileSystemListsHashesAndExportsNodes()
    {
        var fileSystem = Funcs.FileSystemFuncs;
        var package = Context.PackagePath;
        // Setting the last argument to true lists folders only, which drops readme.txt.
        var rootNodes = await fileSystem.GetFileSystemNodesAsync(package, 0, "/", false);
        Assert.Equal(new[] { "apps", "media", "readme.txt" }, rootNodes.Select(x => x.Name));
        Assert.Equal(new[] { "apps", "media" }, (await fileSystem.GetFileSystemNodesAsync(package, 0, "/", true)).Select(x => x.Name));

        var image = fileSystem.GetNode(package, 0, "/media/IMG_0001.png");
        // The image is 16 bytes and its snapshot status is Cached. The expected MD5 is computed
        // from the local copy in lowercase hex, and asking for MD5 only leaves SHA256 empty.
        Assert.Equal((FileSystemNodeType.File, 16L, ".png", NodeSnapshotStatus.Cached), (image.Type, image.Size, image.Extension, image.SnapshotStatus));
        Assert.NotNull(image.ModifiedTime);
        var hash = image.GetHash(true, false);
        Assert.Equal(Convert.ToHexString(MD5.HashData(File.ReadAllBytes(image.LocalPath))).ToLowerInvariant(), hash.MD5);
        Assert.Empty(hash.SHA256);
        // The flags pick the algorithm here too: SHA256 only, 64 hex characters for its 32 bytes,
        // with MD5 left empty.
        var fsHash = fileSystem.GetFileSystemHash(0, false, true);
        Assert.Equal((string.Empty, 64), (fsHash.MD5, fsHash.SHA256.Length));

        await image.ExportAsync();
        // ExportAsync copies into the package's Export folder, under the file system index and
        // then the node's own path.
        Assert.True(File.Exists(Path.Combine(package, "Export", "0", "media", "IMG_0001.png")));
        var target = Path.Combine(fixture.Root, "out", "IMG.png");
        await image.ExportToTargetAsync(target);
        // Exporting twice to the same target writes the second copy as IMG(1).png.
        await image.ExportToTargetAsync(target);
        Assert.True(File.Exists(Path.Combine(fixture.Root, "out", "IMG(1).png")));
        // A folder node exports together with its subfolders, here down to
        // apps/wechat/messages.json.
        await rootNodes[0].ExportToTargetAsync(Path.Combine(fixture.Root, "out", "apps"));
        Assert.True(File.Exists(Path.Combine(fixture.Root, "out", "apps", "wechat", "messages.json")));
    }

    [Fact]
    public async Task ResourcesCountExportAndRejectUnknownKeys()
    {
        var resources = Funcs.ResourceFuncs;
        // The counts are one image and one document. The image sits in the package's Resources
        // folder under Image, then the index, then its path. The root progress ends Successful at
        // 1 of 1.
        Assert.Equal((1, 1), (await resources.GetCountAsync("Image"), await resources.GetCountAsync("Document")));
        Assert.True(File.Exists(Path.Combine(Context.PackagePath, "Resources", "Image", "0", "media", "IMG_0001.png")));
        var progress = Context.ResourceContext.RootProgress;
        Assert.Equal((ProgressStatus.Successful, 1, 1.0), (progress.Status, progress.MaxValue, progress.Progress));
        // An unknown resource key fails in the engine and arrives as a gRPC RpcException.
        await Assert.ThrowsAsync<RpcException>(() => resources.GetCountAsync("Spreadsheet"));
    }

    [Fact]
    public async Task FindFilesReturnsTheMatchesAndUnknownFunctionsThrow()
    {
        // A function takes a name, a run id and JSON arguments, and returns JSON. FindFiles with a
        // PNG pattern returns one entry for each matching path.
        var found = JArray.Parse(await Funcs.FuncFuncs.RunAsync("FindFiles", "run-1", "{\"Pattern\": \"*.png\"}"));
        Assert.Equal("/media/IMG_0001.png", (string)Assert.Single(found)["Path"]);
        // An unknown function name also comes back as an RpcException.
        await Assert.ThrowsAsync<RpcException>(() => Funcs.FuncFuncs.RunAsync("NoSuchFunction", "", "{}"));
    }

    [Fact]
    public void SearchFindsAppsRecordsAndFiles()
    {
        var search = Context.SearchFuncs;
        // The search apps include the DataFile parser as well as the two app parsers. Their order
        // is not fixed, hence the sort.
        Assert.Equal(new[] { "DataFile", "QQ", "WeChat" }, search.GetSearchApps().Select(x => x.Key).OrderBy(x => x, StringComparer.Ordinal));

        // The time prefix matches both WeChat messages, one of them deleted. They are grouped into
        // a single hit carrying their ids 1 and 2.
        var hit = Assert.Single(search.SearchData(new SearchParams(), "2026-12-01T18"));
        Assert.Equal(("WeChat", "Message", 2, 1), (hit.Key, hit.ModelType, hit.Total, hit.TotalRecovery));
        Assert.Equal(new[] { 1, 2 }, hit.Ids);
        // Restricting Keys to QQ leaves no hit, because the matches belong to WeChat.
        Assert.Empty(search.SearchData(new SearchParams { Keys = { "QQ" } }, "2026-12-01T18"));

        // File search ignores case, so img_ matches IMG_0001.png.
        var file = Assert.Single(search.SearchFileSystemData(new SearchParams(), "img_"));
        Assert.Equal((0, "/media/IMG_0001.png"), (file.FsIndex, file.AbsolutePath));
    }

    [Fact]
    public async Task SnapshotRebuildsTheTreeInASnapshotContext()
    {
        // With start set to false, the context's tree comes only from LoadSnapshotAsync, which
        // returns an empty string on success.
        var (snapshot, _) = await fixture.OpenAsync("snapshot", true, Context.PackagePath, start: false);
        Assert.Equal(string.Empty, await SnapshotHelper.LoadSnapshotAsync(snapshot));

        var root = snapshot.DataContext.RootNode;
        // The total of 4 is IM's 3 plus the records' 1. The 5 mounted files that the live root
        // counts are missing, and progress is already 1.
        Assert.Equal((4, 1, 1M), (root.Total, root.TotalRecovery, snapshot.TotalProgress));
        var messages = Assert.Single(Child(Child(root, DataNodeType.AppCategory), DataNodeType.AppCategory_IM).Nodes.First().Nodes);
        // The restored message node's DataSource counts both messages again.
        Assert.Equal(2, messages.Context.Get<DataSource>("DataSource").FetchCount());
    }

    [Fact]
    public async Task ProgressReachesOneAfterAStoppedParseAndClosingWaitsForTheView()
    {
        var (context, client) = await fixture.OpenAsync("closing");
        await client.Funcs.MounterFuncs.RunAsync(new EngineMountData("AndroidFolder", fixture.Source));
        // An unknown parser name is part of the run, and StopAsync is called while the run is
        // going. Both awaits must still return.
        var run = client.Funcs.ParserFuncs.RunAsync(new[] { "WeChat", "NoSuchParser" });
        await client.Funcs.ParserFuncs.StopAsync();
        await run;
        await client.Funcs.ResourceFuncs.ExportToLocalAsync("Image");
        // Total progress reaches 1 even though parsing was stopped, and the unknown parser is
        // marked Failed.
        Assert.Equal(1M, context.TotalProgress);
        Assert.Equal(ProgressStatus.Failed, context.AnalyzeContext.Progresses.FindProgressInfo("NoSuchParser").Status);

        // While a view is open, closing leaves the context listed and its engine running.
        fixture.Manager.IsOpenView = true;
        await fixture.Manager.CloseContextAsync(context);
        Assert.Contains(context, fixture.Manager.Contexts);
        Assert.False(client.HasExited());

        fixture.Manager.IsOpenView = false;
        // With no view open, closing removes the context, detaches its root node from the
        // manager's tree and ends the process. It also leaves IsOpenView false for the other
        // tests.
        await fixture.Manager.CloseContextAsync(context);
        Assert.DoesNotContain(context, fixture.Manager.Contexts);
        Assert.DoesNotContain(context.DataContext.RootNode, fixture.Manager.RootNode.Nodes);
        Assert.True(client.HasExited());
    }

    [Fact]
    public void PluginLabelsFollowTheCultureAndFallBackToTheKey()
    {
        var lang = Context.LangContext;
        Assert.Equal(("消息", "内容"), (lang.GetNode("WeChat", "Message", true), lang.GetView("WeChat", "Content", true)));
        // The culture belongs to the whole process, so finally restores Chinese for the other
        // tests.
        MyApp.LangProvider.Culture = LangCulture.English;
        try
        {
            Assert.Equal(("Messages", "Text"), (lang.GetNode("WeChat", "Message", true), lang.GetView("WeChat", "Content", false)));
        }
        finally
        {
            MyApp.LangProvider.Culture = LangCulture.Chinese;
        }
        // Names that have no label fall back to the key itself.
        Assert.Equal(("Contact", "Sender"), (lang.GetNode("QQ", "Contact", true), lang.GetView("WeChat", "Sender", true)));
    }

    /// <summary>
    /// Single also asserts that exactly one child has the given type.
    /// </summary>
    private static DataNode Child(DataNode node, DataNodeType type) => node.Nodes.Single(x => x.View.Type == type);

    /// <summary>
    /// A record's Obj holds its column values by column name.
    /// </summary>
    private static Dictionary<string, object> Record(Data data) => (Dictionary<string, object>)data.Obj;

    /// <summary>
    /// The password dialog model shown in the manager's host, once it is another than previous.
    /// </summary>
    private async Task<PasswordDialog_Model> DialogAsync(PasswordDialog_Model previous)
    {
        // Polls up to 200 times at 50 ms intervals, about 10 seconds, before giving up with a
        // timeout.
        for (var i = 0; i < 200; i++)
        {
            // Skipping previous keeps a dialog that is still shown from being answered twice.
            if (fixture.Manager.DialogHost.Content is PasswordDialog { DataContext: PasswordDialog_Model model } && model != previous)
            {
                return model;
            }
            await Task.Delay(50);
        }
        throw new TimeoutException("no password dialog was shown");
    }
}
