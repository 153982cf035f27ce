using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using AnalyzeUI.Engine.Interfaces;
using AnalyzeUI.Engine.Models;
using AnalyzeUI.Engine.Services;
using ICSharpCode.SharpZipLib.Zip;
using Newtonsoft.Json.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AnalyzeUI.Engine.Tests;

/// <summary>
/// Records the contexts that the library reports as mounted.
/// </summary>
public sealed class MountHook : IEngineDataInterceptionService
{
    /// <summary>
    /// A concurrent bag lets OnMounted add from any thread while the tests read the bag.
    /// </summary>
    public ConcurrentBag<EngineContext> Mounted { get; } = new ConcurrentBag<EngineContext>();

    public void OnMounted(EngineContext engineContext) => Mounted.Add(engineContext);
}

/// <summary>
/// A plugins folder, a source folder and an encrypted zip made here; the engine stand-in started
/// through EngineService; and one package ("main") with the folder mounted, every parser run and
/// the images exported, as a WPF caller does it.
/// </summary>
public sealed class EngineFixture : IAsyncLifetime
{
    /// <summary>
    /// A new folder for each fixture, removed in DisposeAsync.
    /// </summary>
    public string Root { get; } = Directory.CreateTempSubdirectory("engine-jobs-").FullName;
    public string Source => Path.Combine(Root, "Android");
    public string Zip => Path.Combine(Root, "locked.zip");
    public MountHook Hook { get; } = new MountHook();
    public EngineContextManager Manager { get; } = new EngineContextManager { Name = "Case" };
    public EngineService Service { get; private set; }
    public EngineContext Context { get; private set; }
    public IEngineClient Client { get; private set; }

    /// <summary>
    /// Parent folders are created first so that nested paths such as plugins/Localizations can be
    /// written. A JObject is written as its JSON text.
    /// </summary>
    private static void Write(string path, object content)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllText(path, content.ToString());
    }

    /// <summary>
    /// A rule file of one top node (app or table) over one table node.
    /// </summary>
    private static JObject Rule(string category, string top, string configType, string parameter, string table) => new JObject
    {
        ["ExtendedData"] = new JObject { ["Category"] = category },
        ["Nodes"] = new JArray(new JObject
        {
            ["Path"] = top, ["Name"] = "", ["Parameter"] = parameter,
            ["Config"] = new JObject { ["ConfigType"] = configType, ["Key"] = top },
            ["Nodes"] = new JArray(new JObject
            {
                ["Path"] = table, ["Name"] = "",
                ["Config"] = new JObject { ["ConfigType"] = "Table", ["Sort"] = 1, ["Key"] = table, ["Type"] = "TableView",
                    ["Fields"] = new JArray(new JObject { ["Key"] = "Content", ["Name"] = "内容" }) }
            })
        })
    };

    /// <summary>
    /// RuleFile is key + ".rule.json", so each parser needs a rule file of that name written beside
    /// it in MakeInput.
    /// </summary>
    private static JObject Parser(string key, string name, string category, string[] dependencies, string table, string rulePath, string file) => new JObject
    {
        ["Kind"] = "Parser", ["Key"] = key, ["Name"] = name, ["Version"] = "1.0", ["Platform"] = "Android", ["Category"] = category,
        ["RuleType"] = "App", ["Dependencies"] = new JArray(dependencies), ["RuleFile"] = key + ".rule.json",
        ["Tables"] = new JArray(new JObject { ["Type"] = table, ["RulePath"] = rulePath, ["File"] = file })
    };

    private void MakeInput()
    {
        var plugins = Path.Combine(Root, "plugins");
        Write(Path.Combine(plugins, "folder.json"), new JObject { ["Kind"] = "Mounter", ["Key"] = "AndroidFolder", ["Name"] = "安卓文件夹", ["Platform"] = "Android", ["Formats"] = "folder" });
        Write(Path.Combine(plugins, "zip.json"), new JObject { ["Kind"] = "Mounter", ["Key"] = "AndroidZip", ["Name"] = "安卓 ZIP", ["Platform"] = "Android", ["Formats"] = "zip" });
        Write(Path.Combine(plugins, "wechat.json"), Parser("WeChat", "微信", "IM", new string[0], "Message", "WeChat/Message", "messages.json"));
        Write(Path.Combine(plugins, "qq.json"), Parser("QQ", "QQ", "IM", new[] { "WeChat" }, "Contact", "QQ/Contact", "contacts.json"));
        // The parser with an empty category is the one JobTests expects in DataFileParserPlugins,
        // not in ParserPlugins.
        Write(Path.Combine(plugins, "datafile.json"), Parser("DataFile", "数据文件 记录", "", new string[0], "Record", "Files/Record", "records.json"));
        Write(Path.Combine(plugins, "WeChat.rule.json"), Rule("IM", "WeChat", "Main", "微信", "Message"));
        Write(Path.Combine(plugins, "QQ.rule.json"), Rule("IM", "QQ", "Main", "QQ", "Contact"));
        Write(Path.Combine(plugins, "DataFile.rule.json"), Rule("", "Files", "Table", "记录", "Record"));
        // Only WeChat gets a localization file, so QQ labels fall back to their keys. Rows are
        // keyed Node_ and Field_ with one column per culture.
        Write(Path.Combine(plugins, "Localizations", "WeChat.csv"), "key,zh-CN,en-US,pt_PT\nNode_Message,消息,Messages,Mensagens\nField_Content,内容,Text,Texto\n");

        var alice = new JObject { ["Sender"] = "Alice", ["Content"] = "晚上一起吃饭吗？", ["Time"] = "2026-12-01T18:20:00" };
        // Alice's message is written twice, yet the tests expect only two records here: one from
        // Alice and the deleted one from Bob. Both messages share the time prefix that SearchData
        // looks for.
        Write(Path.Combine(Source, "apps", "wechat", "messages.json"), new JArray(alice, alice.DeepClone(),
            new JObject { ["Sender"] = "Bob", ["Content"] = "这条消息已被删除", ["Time"] = "2026-12-01T18:25:00", ["Deleted"] = true, ["Attachments"] = new JArray("a.jpg") }));
        Write(Path.Combine(Source, "apps", "qq", "contacts.json"), new JArray(new JObject { ["Content"] = "Carol" }));
        Write(Path.Combine(Source, "apps", "records.json"), new JArray(new JObject { ["Content"] = "note" }));
        // Its 16 bytes of text are the Size the tests expect. The .png name is what makes it count
        // as an Image resource.
        Write(Path.Combine(Source, "media", "IMG_0001.png"), "not really a png");
        // The five files written under Source are the mount Total of 5. This one is the single
        // Document resource.
        Write(Path.Combine(Source, "readme.txt"), "a document");

        // The password must match the one typed into the dialog in JobTests. Disposing the stream
        // at the end of the method finishes the archive, which holds one entry.
        using var zip = new ZipOutputStream(File.Create(Zip)) { Password = "secret" };
        zip.PutNextEntry(new ZipEntry("notes/a.txt"));
        zip.Write(new byte[] { 1, 2, 3 });
    }

    /// <summary>
    /// Opens a package in the case, as EngineContextManager.OpenContext does for a WPF caller,
    /// and starts its engine unless asked not to.
    /// </summary>
    public async Task<(EngineContext Context, IEngineClient Client)> OpenAsync(string name, bool isSnapshot = false, string packagePath = null, bool start = true)
    {
        // Giving the context the Hook is what lets tests check that a mount was reported.
        var context = new EngineContext(Service, Hook);
        // Unless told otherwise, each package gets its own folder under Root/packages.
        Manager.OpenContext(name, name, packagePath ?? Path.Combine(Root, "packages", name), isSnapshot, context);
        var client = Service.CreateClient(context);
        // Passing start as false leaves the engine stopped, so a snapshot can be loaded without
        // it.
        if (start) await client.StartAsync();
        return (context, client);
    }

    public async Task InitializeAsync()
    {
        MakeInput();
        Service = new EngineService(new EngineOptions
        {
            Path = EngineProcessTests.EnginePath(),
            DataPath = Root,
            PluginPaths = new[] { Path.Combine(Root, "plugins") }
        });
        await Service.WaitingPluginLoadAsync();

        (Context, Client) = await OpenAsync("main");
        // The folder is mounted first, then every parser is run, then images are exported. The
        // trees, counts and resource files that JobTests checks come from this mount.
        await Client.Funcs.MounterFuncs.RunAsync(new EngineMountData("AndroidFolder", Source));
        // DataFile is in the data-file list only, so both lists are joined to run all three
        // parsers.
        await Client.Funcs.ParserFuncs.RunAsync(Service.ParserPlugins.Concat(Service.DataFileParserPlugins).Select(x => x.Key).ToArray());
        await Client.Funcs.ResourceFuncs.ExportToLocalAsync("Image");
    }

    public async Task DisposeAsync()
    {
        // A copy is taken because closing a context may change Manager.Contexts while it is being
        // looped over.
        foreach (var context in Manager.Contexts.ToArray())
        {
            await context.CloseAsync();
        }
        // Deleting the folder is best effort. A file still held open must not fail the whole
        // fixture.
        try
        {
            Directory.Delete(Root, true);
        }
        catch (IOException)
        {
        }
    }
}
