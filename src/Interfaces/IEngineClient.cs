/*
 * Contract for an engine client exposing callbacks and funcs, async start and exit, and a nullable
 * exit flag.
 */
using System.Threading.Tasks;
using AnalyzeUI.Engine.Callbacks;
using AnalyzeUI.Engine.Funcs;

namespace AnalyzeUI.Engine.Interfaces;

public interface IEngineClient
{
    EngineCallbacks Callbacks { get; }
    EngineFuncs Funcs { get; }

    Task StartAsync();

    Task ExitAsync();

    bool? HasExited();
}
