/*
 * Starts the engine process built under stubs next to the tests, checks it over its client and
 * ends it. It also checks that StartAsync throws when the executable does not exist.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using AnalyzeUI.Engine.Impls;
using AnalyzeUI.Engine.Models;
using Xunit;

namespace AnalyzeUI.Engine.Tests;

public class EngineProcessTests
{
    /// <summary>
    /// The stand-in engine that the same build produced beside this test.
    /// </summary>
    internal static string EnginePath()
    {
        // Trimming the trailing separator lets the walk start at the output folder itself. From
        // repo/tests/AnalyzeUI.Engine.Tests/bin/Debug/net8.0, five Parent steps reach repo, and
        // output.Parent.Name gives Debug. The result is then
        // repo/stubs/AnalyzeEngine/bin/Debug/net8.0/AnalyzeEngine.
        var output = new DirectoryInfo(Path.TrimEndingDirectorySeparator(AppContext.BaseDirectory));
        var root = output.Parent.Parent.Parent.Parent.Parent.FullName;
        var name = OperatingSystem.IsWindows() ? "AnalyzeEngine.exe" : "AnalyzeEngine";
        return Path.Combine(root, "stubs", "AnalyzeEngine", "bin", output.Parent.Name, "net8.0", name);
    }

    [Fact]
    public async Task StartsTheEngineProbesItAndEndsIt()
    {
        var client = new EngineClientProcess(null, new EngineOptions { Path = EnginePath(), DataPath = Path.GetTempPath(), PluginPaths = Array.Empty<string>() });

        await client.StartAsync();
        try
        {
            Assert.True(await client.Funcs.MainFuncs.TestAsync());
            Assert.False(client.HasExited());
        }
        finally
        {
            // Ending the process in finally keeps it from outliving a failed assertion.
            await client.ExitAsync();
        }
        Assert.True(client.HasExited());
    }

    [Fact]
    public async Task StartFailsWhenTheEngineIsMissing()
    {
        var client = new EngineClientProcess(null, new EngineOptions { Path = Path.Combine(Path.GetTempPath(), "no-such-engine") });

        // Assert.ThrowsAsync matches the exact type, so StartAsync must throw a plain Exception
        // and not a subclass.
        var error = await Assert.ThrowsAsync<Exception>(client.StartAsync);
        Assert.Equal("创建分析引擎失败，未找到启动项", error.Message);
    }
}
