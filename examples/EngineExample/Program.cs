/*
 * Runs the engine library end to end from the console. It finds the engine executable beside this
 * build, then registers the engine service and waits on it. It opens a context in a new package
 * folder and, through one client, mounts a source folder, runs every parser plugin and exports
 * images. Main blocks on RunAsync, which closes the manager last, and the data tree is printed
 * depth first.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using AnalyzeUI.Engine.Interfaces;
using AnalyzeUI.Engine.Models;
using AnalyzeUI.Engine.Models.Data;
using AnalyzeUI.Engine.Models.Data.Sources;
using AnalyzeUI.Engine.Services;
using LUE.Services;

namespace EngineExample;

/// <summary>
/// Prints the package that the library reports as mounted.
/// </summary>
internal sealed class PrintingInterception : IEngineDataInterceptionService
{
    public void OnMounted(EngineContext engineContext) => Console.WriteLine($"Mounted: {engineContext.PackagePath}");
}

internal static class Program
{
    [STAThread]
    private static void Main(string[] args)
    {
        // The manager's dialog host is a WPF control, so it is made here on the STA thread.
        var manager = new EngineContextManager { Name = "Example case" };
        // GetResult blocks Main until the work ends and rethrows its exception as it is, not
        // wrapped in an AggregateException.
        RunAsync(manager, args).GetAwaiter().GetResult();
    }

    private static async Task RunAsync(EngineContextManager manager, string[] args)
    {
        var baseDir = AppContext.BaseDirectory;
        // The stand-in engine of the same build: stubs/AnalyzeEngine/bin/<Configuration>/net8.0.
        var output = new DirectoryInfo(Path.TrimEndingDirectorySeparator(baseDir));
        // With baseDir ending in examples/EngineExample/bin/Debug/net8.0, trimming the separator
        // makes output net8.0, and five Parent steps reach the folder that holds both examples and
        // stubs; a shallower folder makes a Parent null and this line throw.
        var root = output.Parent.Parent.Parent.Parent.Parent.FullName;
        // The engine path reuses output.Parent.Name, the configuration folder such as Debug, and
        // adds .exe only on Windows.
        var options = new EngineOptions
        {
            Path = Path.Combine(root, "stubs", "AnalyzeEngine", "bin", output.Parent.Name, "net8.0", OperatingSystem.IsWindows() ? "AnalyzeEngine.exe" : "AnalyzeEngine"),
            DataPath = Path.Combine(baseDir, "data"),
            PluginPaths = new[] { Path.Combine(baseDir, "plugins") }
        };

        var engineService = new EngineService(options);
        Service.Register(engineService);
        await engineService.WaitingPluginLoadAsync();
        Console.WriteLine($"Plugins: {engineService.MounterPlugins.Count} mounters, {engineService.ParserPlugins.Count} parsers");

        var context = new EngineContext(engineService, new PrintingInterception());
        // The name carries the local time to the second, so two runs within one second share a
        // folder.
        var packagePath = Path.Combine(options.DataPath, "Package-" + DateTime.Now.ToString("yyyyMMddHHmmss"));
        manager.OpenContext("package-1", "Sample package", packagePath, false, context);

        var client = engineService.CreateClient(context);
        await client.StartAsync();
        // Set before the mount call below, so it is in place for any password request during
        // mounting.
        context.MountContext.GetPasswordFuncAsync = (mounterKey, path) =>
        {
            Console.Write($"Password for {path} (empty line cancels): ");
            var password = Console.ReadLine();
            // An empty line, or null once input has ended, is sent as "\0", which this prompt
            // treats as cancelling.
            return Task.FromResult(string.IsNullOrEmpty(password) ? "\0" : password);
        };

        var source = args.Length > 0 ? args[0] : Path.Combine(baseDir, "sample", "Android");
        await client.Funcs.MounterFuncs.RunAsync(new EngineMountData("AndroidFolder", source));
        foreach (var result in context.MountContext.MountResultInfos)
        {
            Console.WriteLine($"Mount {result.Path}: file system {result.Index}, {result.Total} files{(result.IsError ? ", failed: " + result.Message : "")}");
        }

        // Every parser plugin's key is passed, so all loaded parsers are asked to run.
        await client.Funcs.ParserFuncs.RunAsync(engineService.ParserPlugins.Select(x => x.Key).ToArray());
        await client.Funcs.ResourceFuncs.ExportToLocalAsync("Image");
        // This path is built here from the package folder; the export call does not return it.
        Console.WriteLine($"Images exported to {Path.Combine(packagePath, "Resources", "Image")}");

        Print(context.DataContext.RootNode, 0);
        await manager.CloseAsync();
    }

    /// <summary>
    /// The tree's headers and totals, and the records of each node that has a data source.
    /// </summary>
    private static void Print(DataNode node, int depth)
    {
        // Two spaces per level: depth 2 gives four spaces, and that node's records get two more.
        var indent = new string(' ', depth * 2);
        Console.WriteLine($"{indent}{node.Header} ({node.Total}, recovered {node.TotalRecovery})");
        var dataSource = node.Context.Get<DataSource>("DataSource");
        if (dataSource != null)
        {
            foreach (var data in dataSource.GetAll())
            {
                // Each record's Obj must be a Dictionary<string, object>; any other type makes
                // this cast throw.
                var record = (System.Collections.Generic.Dictionary<string, object>)data.Obj;
                Console.WriteLine($"{indent}  #{data.Index} [{data.SourceApp}] " + string.Join(", ", record.Select(x => $"{x.Key}={x.Value}")));
            }
        }
        foreach (var child in node.Nodes)
        {
            // Children follow the node's own records, so the tree prints in pre-order.
            Print(child, depth + 1);
        }
    }
}
