/*
 * Contract for a service that is handed the EngineContext through OnMounted.
 */
using AnalyzeUI.Engine.Models;

namespace AnalyzeUI.Engine.Interfaces;

public interface IEngineDataInterceptionService
{
    void OnMounted(EngineContext engineContext);
}
