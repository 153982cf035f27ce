/*
 * Groups search items under one app, taking the key, name and icon from the item it is built from.
 */
using System.Collections.Generic;
using AnalyzeKit.Factory.Search;
using AnalyzeUI.Engine.Helpers;
using AnalyzeUI.Engine.Models.Data;
using LUE;
using System.Windows.Media.Imaging;

namespace AnalyzeUI.Engine.Models
{
    public class EngineSearchApp
    {
        public string Key { get; }
        public string Name { get; }
        public BitmapImage Icon { get; }
        /// <summary>
        /// Starts empty, without even the constructor's item; callers add each item, including that
        /// one.
        /// </summary>
        public List<SearchAppItem> Items { get; } = new List<SearchAppItem>();

        public EngineSearchApp(SearchAppItem appItem)
        {
            Key = appItem.Key;
            Name = appItem.Name;
            Icon = ByteStringHelper.LoadBitmapImage(appItem.Icon) ?? Resource.AsBitmapImage(@"Resources\Default.png");
        }
    }
}
