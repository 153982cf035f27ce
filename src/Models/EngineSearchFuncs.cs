/*
 * Wraps a search provider created from a path. GetSearchApps initialises the provider and groups
 * its apps by key, and the two search methods stream results from it. Every query returns nothing
 * while the engine is working or before CreateSearchProvider has run.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using AnalyzeKit.Factory;
using AnalyzeKit.Factory.Search;
using AnalyzeKit.Factory.Snapshot;
using AnalyzeKit.Proto.Messages;
using AnalyzeKit.Storage;
using AnalyzeUI.Engine.Models.Data;
using LUE.Dialogs;
using LUE.Localization;
using AnalyzeUI.Engine.Views;
using AnalyzeUI.Engine.Helpers;

namespace AnalyzeUI.Engine.Models
{
    public class EngineSearchFuncs
    {
        private readonly EngineContext engineContext;
        private SearchProvider? searchProvider;
        private SearchInfo? searchInfo;

        public EngineSearchFuncs(EngineContext engineContext)
        {
            this.engineContext = engineContext;
        }

        internal void CreateSearchProvider(string path)
        {
            this.searchProvider = AnalyzeKitFactory.CreateSearchProvider(path, new StorageSetting
            {
                NoneTypeConverter = typeName =>
                {
                    if (!typeName.StartsWith("System.Uri,"))
                    {
                        return null;
                    }
                    return typeof(Uri);
                },
            });
        }

        public List<EngineSearchApp> GetSearchApps()
        {
            var appList = new List<EngineSearchApp>();
            if (engineContext.IsWorking)
            {
                return appList;
            }
            
            // The provider's Init result is cached. A null result leaves searchInfo null, so the
            // next call tries Init again.
            searchInfo ??= searchProvider?.Init();

            if (searchInfo == null)
            {
                return appList;
            }

            foreach (var appItem in searchInfo.AppList)
            {
                // Items sharing a Key join one app, in first-seen order. Keys A, B, A give two
                // apps, with A holding two items.
                var app = appList.FirstOrDefault(a => a.Key.Equals(appItem.Key));
                if (app == null)
                {
                    app = new EngineSearchApp(appItem);
                    appList.Add(app);
                }

                app.Items.Add(appItem);
            }

            return appList;
        }

        public IEnumerable<SnapshotItem> SearchData(SearchParams searchParams, string keyWord)
        {
            // Because this is an iterator, these checks run when enumeration starts, not when
            // SearchData is called. IsWorking is read at the first MoveNext.
            if (engineContext.IsWorking)
            {
                yield break;
            }

            if (searchProvider == null)
            {
                yield break;
            }

            foreach (var item in searchProvider.SearchOfSnapshot(keyWord, searchParams))
            {
                yield return item;
            }
        }

        public IEnumerable<SearchFileSystemNode> SearchFileSystemData(SearchParams searchParams, string keyWord)
        {
            if (engineContext.IsWorking)
            {
                yield break;
            }

            if (searchProvider == null)
            {
                yield break;
            }

            // Applies the same deferred checks as SearchData to the file-system search.
            foreach (var item in searchProvider.SearchOfFileSystem(keyWord, searchParams))
            {
                yield return item;
            }
        }
    }
}
