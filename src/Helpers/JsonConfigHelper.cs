/*
 * Reads and writes a config object as JSON, falling back to a new T instead of throwing.
 */
using LUE.IO;
using LUE.Logging;
using Newtonsoft.Json;

using System;

namespace AnalyzeUI.Engine.Helpers;

public static class JsonConfigHelper
{
    /// <summary>
    /// Gives a new T when the file is missing, when the JSON deserializes to null (as the literal
    /// null does), or on any error, which is logged.
    /// </summary>
    public static T Load<T>(string configFile, params JsonConverter[] converters) where T : class, new()
    {
        try
        {
            if (configFile.FileExists() == false)
            {
                return new T();
            }

            var config = JsonConvert.DeserializeObject<T>(configFile.ReadFile(), converters);
            if (config == null)
            {
                config = new T();
            }

            return config;
        }
        catch (Exception ex)
        {
            Log.Error(ex);
        }

        return new T();
    }

    /// <summary>
    /// A null config is written as a fresh default T. Write errors are logged and swallowed, so
    /// callers cannot tell whether the file changed.
    /// </summary>
    public static void Save<T>(T config, string configFile, params JsonConverter[] converters) where T : class, new()
    {
        try
        {
            var cfg = config;
            if (config == null)
            {
                cfg = new T();
            }

            configFile.WriteFile(JsonConvert.SerializeObject(cfg, Formatting.Indented, converters));
        }
        catch (Exception ex)
        {
            Log.Error(ex);
        }
    }
}
