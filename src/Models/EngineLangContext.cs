/*
 * Translates node and field keys for a package using per-source CSV files found in the package's
 * Localizations folder. Each file is loaded at most once and cached as key to three translations,
 * and a missing or unreadable file is cached as an empty map. Get checks the plugin's file and the
 * "Common" file in an order set by isApp, and returns the untranslated key when neither has a
 * match.
 */
using LUE;
using LUE.Convert;
using LUE.Documents;
using LUE.IO;
using LUE.Localization;
using LUE.Logging;
using System;
using System.Collections.Generic;
using System.IO;

namespace AnalyzeUI.Engine.Models
{
    public class EngineLangContext
    {
        private readonly EngineContext engineContext;
        /// <summary>
        /// Maps source name to row key to translations ordered zh-CN, en-US, pt_PT, matching the
        /// CSV columns.
        /// </summary>
        private readonly Dictionary<string, Dictionary<string, string[]>> cache = new();

        public EngineLangContext(EngineContext engineContext)
        {
            this.engineContext = engineContext;
        }

        public string Path => engineContext.PackagePath;

        public class LangCsv
        {
            [CsvProperty("", 0)]
            public string Key { get; set; }
            [CsvProperty("zh-CN", 1)]
            public string zh_CN { get; set; }
            [CsvProperty("en-US", 2)]
            public string en_US { get; set; }
            [CsvProperty("pt_PT", 3)]
            public string pt_PT { get; set; }
        }

        private string GetCore(string source, string oldKey, string key)
        {
            Dictionary<string, string[]> langMap;
            // The lock makes the check, the load and the insert atomic, so concurrent callers load
            // a given source only once.
            lock (cache)
            {
                if (!cache.ContainsKey(source))
                {
                    var langFileName = PathExtensions.Combine(Path, $"Localizations\\{source}.csv");
                    try
                    {
                        if (langFileName.FileExists())
                        {
                            var langRows = CsvFile.Load<LangCsv>(langFileName, null);
                            var loadedLangMap = new Dictionary<string, string[]>();
                            foreach (var lang in langRows)
                            {
                                // If keys repeat, the later row overwrites the earlier one.
                                loadedLangMap[lang.Key] = new[] { lang.zh_CN, lang.en_US, lang.pt_PT };
                            }
                            cache[source] = loadedLangMap;
                        }
                        else
                        {
                            Log.Warn($"未找到插件翻译文件：{langFileName}");
                        }
                    }
                    catch (Exception ex)
                    {
                        // Caching an empty map after a failed load, as also happens for a missing
                        // file, stops later lookups from retrying and repeating the log for that
                        // source.
                        cache[source] = new Dictionary<string, string[]>();
                        Log.Info($"加载插件翻译出现问题 {langFileName}", ex);
                    }
                    if (!cache.ContainsKey(source))
                        cache[source] = new Dictionary<string, string[]>();
                }
                langMap = cache[source];
            }
            if (!langMap.ContainsKey(key)) return oldKey;
            var value = langMap[key];
            var langIndex = MyApp.LangProvider.Culture switch
            {
                LangCulture.English => 1,
                LangCulture.Portuguese => 2,
                _ => 0
            };
            // Chinese is the default at index 0. If a row has fewer entries than the culture
            // index, the first entry is used, and an empty row returns oldKey.
            return (langIndex >= value.Length ? (value.Length == 0 ? oldKey : value[0]) : value[langIndex]);
        }

        /// <summary>
        /// Misses are detected by comparing the result with oldKey, so the second source is tried
        /// only when the first returns the key unchanged.
        /// </summary>
        private string Get(string sourcePlugin, string oldKey, string key, bool isApp)
        {
            if (isApp)
            {
                var result = GetCore(sourcePlugin, oldKey, key);
                if (result != oldKey) return result;
                return GetCore("Common", oldKey, key);
            }
            else
            {
                var result = GetCore("Common", oldKey, key);
                if (result != oldKey) return result;
                return GetCore(sourcePlugin, oldKey, key);
            }
        }

        /// <summary>
        /// A key such as "a.b" is looked up as "Node_a_b", or as "Field_a_b" in GetView, and the
        /// original key is returned when no translation is found.
        /// </summary>
        public string GetNode(string sourcePlugin, string key, bool isApp) => Get(sourcePlugin, key, $"Node_{key.Replace(".", "_")}", isApp);
        public string GetView(string sourcePlugin, string key, bool isApp) => Get(sourcePlugin, key, $"Field_{key.Replace(".", "_")}", isApp);
    }
}
