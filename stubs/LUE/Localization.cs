// Replacement of LUE's localization: texts by key from every Languages/*.csv beside the program.
using System;
using System.Collections.Generic;
using System.IO;
using LUE.Convert;
using LUE.Documents;

namespace LUE.Localization
{
    public enum LangCulture
    {
        Chinese,
        English,
        Portuguese
    }

    public class LangProvider
    {
        public LangCulture Culture { get; set; } = LangCulture.Chinese;
    }

    public static class Lang
    {
        private sealed class Row
        {
            [CsvProperty("", 0)]
            public string Key { get; set; }
            [CsvProperty("zh-CN", 1)]
            public string Chinese { get; set; }
            [CsvProperty("en-US", 2)]
            public string English { get; set; }
            [CsvProperty("pt_PT", 3)]
            public string Portuguese { get; set; }
        }

        private static readonly Lazy<Dictionary<string, Row>> texts = new Lazy<Dictionary<string, Row>>(Load);

        private static Dictionary<string, Row> Load()
        {
            var map = new Dictionary<string, Row>();
            var folder = Path.Combine(AppContext.BaseDirectory, "Languages");
            if (!Directory.Exists(folder))
            {
                return map;
            }
            foreach (var file in Directory.GetFiles(folder, "*.csv"))
            {
                foreach (var row in CsvFile.Load<Row>(file, null))
                {
                    if (!string.IsNullOrEmpty(row.Key))
                    {
                        map[row.Key] = row;
                    }
                }
            }
            return map;
        }

        /// <summary>
        /// The text of the current culture's column, zh-CN when that cell is empty, the key itself
        /// when no file has it; formatted with args when there are any.
        /// </summary>
        public static string Get(string key, params object[] args)
        {
            if (key == null || !texts.Value.TryGetValue(key, out var row))
            {
                return key;
            }
            var text = MyApp.LangProvider.Culture switch
            {
                LangCulture.English => row.English,
                LangCulture.Portuguese => row.Portuguese,
                _ => row.Chinese
            };
            if (string.IsNullOrEmpty(text))
            {
                text = row.Chinese ?? string.Empty;
            }
            return args != null && args.Length > 0 ? string.Format(text, args) : text;
        }

        public static string Get(Enum key, params object[] args) => Get(key.ToString(), args);
    }
}
