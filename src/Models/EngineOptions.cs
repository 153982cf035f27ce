/*
 * Settings for starting the engine. As a struct, each copy carries its own values.
 */
using System;

namespace AnalyzeUI.Engine.Models
{
    public struct EngineOptions
    {
        public string Path { get; set; }
        public string DataPath { get; set; }
        public string[] PluginPaths { get; set; }
        public bool DebugEngine { get; set; }
        public Action<string[]> PluginEngineCreator { get; set; }
    }
}
