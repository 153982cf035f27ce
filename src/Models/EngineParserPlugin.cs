/*
 * Copies a parser's reported info into display properties and derives a sort priority from its
 * category and name.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using AnalyzeKit.Proto.Messages;
using AnalyzeUI.Engine.Helpers;
using LUE;
using System.Windows.Media.Imaging;

namespace AnalyzeUI.Engine.Models
{
    public class EngineParserPlugin
    {
        public string Name { get; }
        public string Version { get; }
        public BitmapImage Icon { get; }
        public string Platform { get; }
        public string Key { get; }
        public string RuleType { get; }
        public string Category { get; }
        /// <summary>
        /// Starts empty; nothing in this class fills it.
        /// </summary>
        public List<EngineParserPlugin> Dependencies { get; } = new List<EngineParserPlugin>();
        public string BundleId { get; }
        public int Priority { get; }

        public EngineParserPlugin(ParserInfo parserInfo)
        {
            Key = parserInfo.Key;
            BundleId = parserInfo.BundleId;
            Name = parserInfo.Name;
            Version = parserInfo.Version;
            Platform = parserInfo.Platform;
            RuleType = parserInfo.RuleType;
            // A blank or whitespace category becomes "None", and that value, not the original,
            // feeds the priority lookup below.
            Category = string.IsNullOrWhiteSpace(parserInfo.Category) ? "None" : parserInfo.Category;
            // Uses the default image when the icon bytes do not load.
            Icon = ByteStringHelper.LoadBitmapImage(parserInfo.Icon) ?? Resource.AsBitmapImage(@"Resources\Default.png");

            Priority = ParserPluginSortHelper.GetPriorityByString(Category, Name);
        }
    }
}
