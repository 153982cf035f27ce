/*
 * Launches the engine as a child process, or through a plugin creator, and connects to it, holding
 * the callback service and function client that talk to it. StartAsync first opens callbacks on a
 * random port, then starts the engine on another random port and probes it until it answers, then
 * runs InitAsync. ExitAsync stops the process, then Funcs, then Callbacks.
 */
using AnalyzeUI.Engine.Callbacks;
using AnalyzeUI.Engine.Funcs;
using AnalyzeUI.Engine.Helpers;
using AnalyzeUI.Engine.Interfaces;
using AnalyzeUI.Engine.Models;

using LUE.IO;
using LUE.Logging;
using LUE.Threading;

using System;
using System.Diagnostics;
using System.Threading.Tasks;

namespace AnalyzeUI.Engine.Impls;

public class EngineClientProcess : IEngineClient
{
    private readonly EngineContext context;

    private readonly EngineOptions options;

    private const int delay = 100;

    private SimpleProcess? engineProcess;

    public EngineCallbacks Callbacks { get; private set; }

    public EngineFuncs Funcs { get; private set; }

    public EngineClientProcess(EngineContext context, EngineOptions options)
    {
        this.context = context;
        this.options = options;

        if (context != null)
        {
            context.Client = this;
            // IsExportResources is true only when no PluginEngineCreator is set.
            context.IsExportResources = (options.PluginEngineCreator == null);
        }
    }

    public async Task StartAsync()
    {
        // A null Path makes this comparison null rather than false, so only a missing file at a
        // given path throws here.
        if (options.Path?.FileExists() == false) throw new Exception("创建分析引擎失败，未找到启动项");

        // Up to ten callback ports are tried, with a 100 ms wait after each failure. Callbacks
        // stays null if all ten fail.
        for (int i = 0; i < 10; i++)
        {
            try
            {
                int callbackPort = PortHelper.RandomPort();
                Log.Info($"创建回调服务，端口：{callbackPort}，第 {i + 1} 次");
                Callbacks = new EngineCallbacks(context, callbackPort);
                break;
            }
            catch (Exception ex)
            {
                Log.Error("创建回调服务错误", ex);
                await Task.Delay(delay).ConfigureAwait(false);
            }
        }

        if (Callbacks == null) throw new Exception("创建分析引擎失败，无法创建回调服务");

        string parentId = Process.GetCurrentProcess().Id.ToString();
        for (int i = 0; i < 10; i++)
        {
            int port = PortHelper.RandomPort();
            Log.Info($"创建分析引擎，端口：{port}，第 {i + 1} 次");

            string[] arguments = [
                "-p", port.ToString(), "-m", parentId,
                "--log:quchong",
            ];

            // Stays null on the PluginEngineCreator path, so engineProcess, and with it HasExited,
            // are null in that mode.
            SimpleProcess? process = null;
            if (options.PluginEngineCreator == null)
            {
                process = options.DebugEngine
                    ? options.Path.CreateShellCommand(arguments)
                    : options.Path.CreateCommand(arguments);

                process.Start();
            }
            else
            {
                options.PluginEngineCreator.Invoke(arguments);
            }

            // Each launch gets 300 ms, then up to ten probes, each after a 100 ms pause. That is
            // about 1.3 s plus probe time before the next launch on a new port.
            await Task.Delay(300).ConfigureAwait(false);

            var func = new EngineFuncs(context, Callbacks, options, port);
            for (var j = 0; j < 10; j++)
            {
                await Task.Delay(delay).ConfigureAwait(false);
                Log.Info($"连接分析引擎，端口：{port}，第 {j + 1} 次");
                if (await func.MainFuncs.TestAsync().ConfigureAwait(false))
                {
                    engineProcess = process;
                    Funcs = func;
                    // Funcs is assigned before InitAsync, so if InitAsync throws, Funcs already
                    // points at this engine.
                    await Funcs.MainFuncs.InitAsync().ConfigureAwait(false);
                    return;
                }
            }

            // 启动会超时，导致AnalyzeUI.Engine.WPF有2个进程未关闭，杀掉进程
            if (process?.HasExited() == false)
            {
                process.Kill();
            }

            process = null;
        }

        throw new Exception("创建分析引擎失败，无法连接到分析引擎");
    }

    public async Task ExitAsync()
    {
        // HasExited is null when no process is held, including on the PluginEngineCreator path. In
        // that case this returns without closing Funcs or Callbacks.
        if (HasExited() != false)
        {
            return;
        }

        Log.Info("正在关闭分析引擎...");

        if (engineProcess != null)
        {
            engineProcess.Kill();

            // Waits for the process to end before closing the function client and the callback
            // service.
            engineProcess.WaitForExit();
        }

        Log.Info("正在关闭 Funcs...");
        if (Funcs != null)
        {
            await Funcs.ExitAsync().ConfigureAwait(false);
        }

        Log.Info("正在关闭 Callbacks...");
        if (Callbacks != null)
        {
            await Callbacks.ExitAsync().ConfigureAwait(false);
        }

        Log.Info("分析引擎已关闭");
    }

    public bool? HasExited()
    {
        return engineProcess?.HasExited();
    }
}
