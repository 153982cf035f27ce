/*
 * Builds a display tree of DataNode objects under one package root from rule chains. OnDataNotify
 * resolves a chain from a rule file and rule path. It finds the category node: an app category
 * plus a sub-category when the chain's first config is Main, otherwise the plain category. It then
 * walks the chain down to its leaf, stores the reported ids in a DataSource kept in the leaf's
 * Context, and adds the totals. GetDataNodes runs the same lookup without recording data. Each
 * tree step calls Nodes.Find with a key, a sort value and a callback that sets up the node.
 */
namespace AnalyzeUI.Engine.Models.Data
{
    using System.IO;
    using System.Linq;
    using AnalyzeKit.Rule;
    using LUE;

    public class EngineDataContext
    {
        public EngineContext EngineContext { get; }

        public DataNode RootNode { get; }

        public EngineLangContext LangContext => EngineContext.LangContext;

        public string PackagePath => EngineContext.PackagePath;

        public AnalyzeUI.Engine.Interfaces.IEngineClient Client => EngineContext.Client;

        public EngineDataContext(EngineContext engineContext)
        {
            this.EngineContext = engineContext;
            // The root's header falls back to an empty string when the engine context has no name.
            this.RootNode = new DataNode()
            {
                EngineContext = engineContext,
                Header = engineContext.Name ?? string.Empty,
                Icon = Resource.AsBitmapImage(@"Resources\Node\Package.png"),
                View =
                {
                    Type = DataNodeType.Package
                }
            };
        }

        public DataNode FindFilesystemNode()
        {
            // Looks up the file-system node under the root by the key FileSystem with sort value
            // 0; the callback sets its type, icon and localized header.
            return this.RootNode.Nodes.Find($"{DataNodeType.FileSystem}", 0, node =>
            {
                node.View.Type = DataNodeType.FileSystem;
                node.Icon = Resource.AsBitmapImage(@"Resources\Node\FileSystem.png");
                node.Header = LUE.Localization.Lang.Get(AnalyzeUI.Localization.LangKey.数据源);
            });
        }

        /// <summary>
        /// Any exception, including one from RuleFactory.Get, is logged together with the rule file
        /// path and is not passed on to the caller.
        /// </summary>
        public void OnDataNotify(string parserKey, string sourceApp, string modelType,
                        System.Collections.Generic.List<int> ids, int total, int totalRecovery, string ruleFilePath, string rulePath)
        {
            try
            {
                // Without a rule path there is no chain to place the data on, so the report is
                // dropped.
                if (string.IsNullOrEmpty(rulePath))
                    return;

                var ruleChain = RuleFactory.Get(ruleFilePath, rulePath);
                // A chain whose first config type is Main is treated as an app chain; First throws
                // on an empty chain, and the catch below logs that.
                var isApp = ruleChain.First().Config.ConfigType == ConfigType.Main;
                // For an app chain, a Category value X gives the key AppCategory_X, which must be
                // a DataNodeType member name; the ternary reads ExtendedData only for app chains.
                var categoryNode = FindCategoryNode(isApp ? DataNodeType.AppCategory : DataNodeType.Category,
                                                    isApp ? $"{DataNodeType.AppCategory}_{ruleChain.ExtendedData["Category"]}" : string.Empty);
                if (categoryNode is null)
                {
                    LUE.Logging.Log.Warn($"发现未找到的类别：{DataNodeType.AppCategory}_{ruleChain.ExtendedData["Category"]}");
                    return;
                }

                var dataNode = FindChainNode(categoryNode, ruleChain, parserKey, isApp);
                if (dataNode is null) return;

                // Data and totals both land on the leaf node of the chain, not on its ancestors.
                UpdateNodeData(dataNode, parserKey, sourceApp, modelType, ids);
                UpdateNodeTotal(dataNode, total, totalRecovery);
            }
            catch (System.Exception ex)
            {
                LUE.Logging.Log.Error($"获取规则发现错误\n{ruleFilePath}\n{ex}");
            }
        }

        /// <summary>
        /// Does the same lookup as OnDataNotify but returns the leaf node in a list; an empty rule
        /// path, an unknown category or any failure gives an empty list.
        /// </summary>
        public System.Collections.Generic.List<DataNode> GetDataNodes(string parserKey, string ruleFilePath, string rulePath)
        {
            var ret = new System.Collections.Generic.List<DataNode>();
            try
            {
                if (string.IsNullOrEmpty(rulePath))
                    return ret;

                var ruleChain = RuleFactory.Get(ruleFilePath, rulePath);
                var isApp = ruleChain.First().Config.ConfigType == ConfigType.Main;
                var categoryNode = FindCategoryNode(isApp ? DataNodeType.AppCategory : DataNodeType.Category,
                                                    isApp ? $"{DataNodeType.AppCategory}_{ruleChain.ExtendedData["Category"]}" : string.Empty);
                if (categoryNode is null)
                {
                    return ret;
                }

                var dataNode = FindChainNode(categoryNode, ruleChain, parserKey, isApp);
                if (dataNode != null)
                {
                    ret.Add(dataNode);
                }
            }
            catch (System.Exception ex)
            {
                LUE.Logging.Log.Error($"GetDataNodes 获取规则发现错误\n{ruleFilePath}\n{ex}");
            }
            return ret;
        }

        /// <summary>
        /// 查找分类节点
        /// </summary>
        private DataNode FindCategoryNode(DataNodeType parentNodeType, string subNodeCategory)
        {
            // Plain categories sort with 100 and app categories with 200; the header is looked up
            // with the language key View_ followed by the type name.
            var categoryNode = this.RootNode.Nodes.Find(parentNodeType.ToString(), parentNodeType == DataNodeType.Category ? 100 : 200, node =>
            {
                node.View.Type = parentNodeType;
                node.Header = LUE.Localization.Lang.Get($"View_{parentNodeType}");
                node.Icon = LoadBitmapImage($@"Resources\Node\{parentNodeType}.png");
            });

            if (string.IsNullOrWhiteSpace(subNodeCategory))
                return categoryNode;

            // A sub-category that is not a DataNodeType name is logged and yields null, so both
            // callers skip the report.
            if (System.Enum.TryParse<DataNodeType>(subNodeCategory, out var subNodeType) is false)
            {
                LUE.Logging.Log.Warn($"子分类 {subNodeCategory} 未找到");
                return null;
            }
            var priority = Helpers.ParserPluginSortHelper.GetPriority(subNodeType, string.Empty);
            return categoryNode.Nodes.Find(subNodeType.ToString(), priority, node =>
            {
                node.View.Type = subNodeType;
                node.Header = LUE.Localization.Lang.Get($"View_{subNodeType}");
                node.Icon = LoadBitmapImage($@"Resources\Node\{subNodeType}.png");
            });
        }

        /// <summary>
        /// Walks the rule chain down from the category node, one tree level per rule node keyed by
        /// its Path, and returns the last node reached.
        /// </summary>
        private DataNode FindChainNode(DataNode parentNode, RuleNodeChain chain, string sourcePlugin, bool isApp)
        {
            var dataNode = parentNode;
            for (var i = 0; i < chain.Count; i++)
            {
                // The loop counter is copied so each callback sees its own iteration's index, not
                // the shared for variable, in case Find runs the callback later.
                var index = i;
                var ruleNode = chain[i];
                var sort = ruleNode.Config.Sort;
                // Only the first level takes its sort value from ParserPluginSortHelper, using the
                // parent's view type and the rule parameter; deeper levels use the config's Sort.
                if (index == 0)
                {
                    sort = Helpers.ParserPluginSortHelper.GetPriority(parentNode.View.Type, ruleNode.Parameter);
                }
                dataNode = dataNode.Nodes.Find(ruleNode.Path, sort, subNode =>
                {
                    subNode.View.IsApp = isApp;
                    // Only the first level of an app chain is typed App; every other level, and
                    // each level of a non-app chain, is typed Json.
                    subNode.View.Type = index == 0 && isApp ? DataNodeType.App : DataNodeType.Json;

                    var parser = subNode.Parser;
                    parser.Plugin = sourcePlugin;
                    parser.RuleNode = ruleNode;
                    parser.Fields = ruleNode.Config.Fields;

                    // ViewType is assigned only when the rule config has fields.
                    if (ruleNode.Config.Fields.Any())
                    {
                        parser.ViewType = ruleNode.Config.Type;
                    }

                    // The header is the rule's Name if set, otherwise its Parameter, otherwise a
                    // language lookup by plugin, config key and app flag.
                    if (string.IsNullOrWhiteSpace(ruleNode.Name) is false)
                    {
                        subNode.Header = ruleNode.Name;
                    }
                    else if (string.IsNullOrWhiteSpace(ruleNode.Parameter) is false)
                    {
                        subNode.Header = ruleNode.Parameter;
                    }
                    else
                    {
                        subNode.Header = this.LangContext.GetNode(sourcePlugin, ruleNode.Config.Key, isApp);
                    }
                    subNode.Icon = LoadBitmapImageFromBase64(ruleNode.Config.Icon?.Base64);
                });
            }

            // An empty chain leaves dataNode at the parent; this returns null, so no data is filed
            // on the category node itself.
            return dataNode != parentNode ? dataNode : null;
        }

        private void UpdateNodeData(DataNode dataNode, string parserKey, string sourceApp, string type, System.Collections.Generic.List<int> ids)
        {
            if (dataNode is null) return;

            // The node's DataSource is created on first use with this package path and is reused
            // by every later report for that node.
            var dataSource = dataNode.Context.Get("DataSource", () => new Sources.DataSource(this.PackagePath));
            if (dataSource is null)
                return;

            // FileSystemFuncs is passed as null when there is no client or function set; ids are
            // merged per parser, type and source app.
            dataSource.AddGroup(this.Client?.Funcs?.FileSystemFuncs, parserKey, sourceApp, type, ids);
        }

        private void UpdateNodeTotal(DataNode dataNode, int total, int totalRecovery)
        {
            if (dataNode is null) return;

            // Totals add up across reports, so reports of 5 and 3 records leave Total at 8.
            dataNode.Total += total;
            dataNode.TotalRecovery += totalRecovery;
        }

        /// <summary>
        /// Falls back to Resources\Default.png when the path is null, when nothing loads, or when
        /// loading throws.
        /// </summary>
        private static System.Windows.Media.Imaging.BitmapImage LoadBitmapImage(string path)
        {
            try
            {
                if (path is not null)
                {
                    var image = Resource.AsBitmapImage(path);
                    if (image is not null)
                        return image;
                }
            }
            catch (System.Exception ex)
            {
                LUE.Logging.Log.Error("获取节点图标", ex);
            }
            return Resource.AsBitmapImage($@"Resources\Default.png");
        }

        /// <summary>
        /// Null input or bad Base64, which throws FormatException, ends in the default image
        /// through LoadBitmapImage(null).
        /// </summary>
        private static System.Windows.Media.Imaging.BitmapImage LoadBitmapImageFromBase64(string base64)
        {
            try
            {
                if (base64 is not null)
                {
                    var image = Helpers.ByteStringHelper.LoadBitmapImage(System.Convert.FromBase64String(base64));
                    if (image is not null)
                        return image;
                }
            }
            catch (System.Exception ex)
            {
                LUE.Logging.Log.Error("获取节点图标", ex);
            }
            return LoadBitmapImage(null);
        }
    }
}
