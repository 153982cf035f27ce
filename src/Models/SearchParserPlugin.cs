/*
 * A mutable record of a search parser's name, version, platform, key and category, all set by the
 * constructor and changeable afterwards.
 */
using System;

namespace AnalyzeUI.Engine.Models
{
    public class SearchParserPlugin
    {
        public string Name { get; set; }
        public string Version { get; set; }
        public string Platform { get; set; }
        public string Key { get; set; }
        public string Category { get; set; }

        public SearchParserPlugin(string name, string version, string platform, string key, string category)
        {
            Name = name;
            Version = version;
            Platform = platform;
            Key = key;
            Category = category;
        }
    }
}
