/*
 * Holds the state of one opened package: its option flags, name, path, client and the sub-contexts
 * for language, data, mount, analysis, resources, search and functions, each built with a
 * reference back to it. The package Id is stored on the data root node rather than in a field.
 * OnProgressChanged combines mount, analysis and resource progress into TotalProgress and raises
 * OnTotalProgressChanged, and CloseAsync disposes every data source in the node tree before
 * exiting the client.
 */
using System;
using System.Threading.Tasks;
using AnalyzeUI.Engine.Interfaces;
using AnalyzeUI.Engine.Models.Data;
using AnalyzeUI.Engine.Models.Data.Sources;
using AnalyzeUI.Engine.Services;
using LUE.Binder;
using LUE.Controls;
using LUE.Logging;
using LUE.Navigator.Region;

namespace AnalyzeUI.Engine.Models
{
    public class EngineContext : Model
    {
        /// <summary>
        /// Raised by OnProgressChanged with the newly computed total, which is 1 for snapshots.
        /// </summary>
        public event EventHandler<decimal> OnTotalProgressChanged;

        private EngineContextManager contextManager;
        public EngineContextManager ContextManager { get => contextManager; set => SetValue(ref contextManager, value); }

        public EngineLangContext LangContext { get; }
        public EngineDataContext DataContext { get; }
        public EngineMountContext MountContext { get; }
        public EngineAnalyzeContext AnalyzeContext { get; }
        public EngineResourceContext ResourceContext { get; }
        public FuncContext FuncContext { get; set; }
        public EngineSearchFuncs SearchFuncs { get; }

        private bool dataDeduplication = true;
        public bool DataDeduplication { get => dataDeduplication; set => SetValue(ref dataDeduplication, value); }

        private bool recovery = true;
        public bool Recovery { get => recovery; set => SetValue(ref recovery, value); }

        private bool deepRecovery = false;
        /// <summary>
        /// Reads true only while Recovery is also on, but the setter stores deepRecovery
        /// independently, so switching Recovery back on restores the earlier DeepRecovery choice.
        /// </summary>
        public bool DeepRecovery { get => recovery && deepRecovery; set => SetValue(ref deepRecovery, value); }

        private Platform platform;
        public Platform Platform { get => platform; set => SetValue(ref platform, value); }

        public string Id
        {
            // Kept under the "packageId" key of the data root node's context, so it depends on
            // DataContext, which the constructor creates.
            get => DataContext.RootNode.Context.Get<string>("packageId");
            internal set => DataContext.RootNode.Context.Set("packageId", value);
        }

        private string name;
        public string Name
        {
            get => name;
            // The data root node's header mirrors the name, and a null name becomes an empty
            // header.
            set => SetValue(ref name, value,
                () => DataContext.RootNode.Header = value ?? string.Empty);
        }

        private string packagePath = string.Empty;
        public string PackagePath
        {
            get => packagePath;
            // The SetValue callback builds a search provider for the new path; SearchFuncs is
            // created first in the constructor, so it exists here.
            internal set => SetValue(ref packagePath, value,
              () => SearchFuncs.CreateSearchProvider(value));
        }

        private string extractType = string.Empty;
        public string ExtractType { get => extractType; set => SetValue(ref extractType, value); }

        public bool IsExportResources { get; internal set; }

        private IEngineClient client;
        public IEngineClient Client
        {
            get => client;
            set => SetValue(ref client, value);
        }

        private bool isSnapshot;
        public bool IsSnapshot
        {
            get => isSnapshot;
            // Changing the snapshot flag recomputes progress immediately, so a snapshot shows as
            // complete without any parser running.
            internal set => SetValue(ref isSnapshot, value, OnProgressChanged);
        }

        /// <summary>
        /// True until the weighted total reaches 1, which for snapshots is forced at once.
        /// </summary>
        public bool IsWorking => TotalProgress < 1;

        private decimal totalProgress;
        public decimal TotalProgress
        {
            get => totalProgress;
            private set => SetValue(ref totalProgress, value);
        }

        internal void OnProgressChanged()
        {
            if (IsSnapshot)
            {
                TotalProgress = 1;
                OnTotalProgressChanged?.Invoke(this, 1);
            }
            else
            {
                // Weights are 20% mount, 60% analysis and 20% resources; without resource export
                // that share counts as done. Example: mount 1, analysis 0.5, no export gives 0.2 +
                // 0.3 + 0.2 = 0.7.
                var mTotalProgress = MountContext.Progresses.TotalProgress * 0.2M
                                     + AnalyzeContext.Progresses.TotalProgress * 0.6M
                                     + (IsExportResources ? (decimal)ResourceContext.RootProgress.Progress : 1) * 0.2M;
                TotalProgress = mTotalProgress;
                OnTotalProgressChanged?.Invoke(this, mTotalProgress);
            }
        }

        /// <summary>
        /// Walks the tree depth-first, disposing the DataSource stored under "DataSource" on each
        /// node that has one, then recursing into every child.
        /// </summary>
        private static void CloseNode(DataNode node)
        {
            var dataSource = node.Context.Get<DataSource>("DataSource");
            if (dataSource != null)
            {
                Log.Info($"释放节点{node.Header} 的 DataSource");
                dataSource.Dispose();
            }
            foreach (var child in node.Nodes)
                CloseNode(child);
        }

        /// <summary>
        /// 关闭上下文
        /// </summary>
        public Task CloseAsync()
        {
            CloseNode(DataContext.RootNode);
            // A null client makes the comparison false, so no exit is attempted; an exit is
            // requested only when the client reports it has not exited.
            return Client?.HasExited() == false ? Client.ExitAsync() : Task.CompletedTask;
        }
        public LightDialogHost DialogHost { get; internal set; }
        public RegionManager RegionManager { get; internal set; }

        /// <summary>
        /// Sub-contexts are created in this order, so during each constructor only the ones built
        /// earlier are non-null.
        /// </summary>
        public EngineContext(EngineService engineService, IEngineDataInterceptionService engineDataInterceptionService)
        {
            SearchFuncs = new EngineSearchFuncs(this);
            LangContext = new EngineLangContext(this);
            DataContext = new EngineDataContext(this);
            MountContext = new EngineMountContext(this, engineService, engineDataInterceptionService);
            AnalyzeContext = new EngineAnalyzeContext(this, engineService);
            ResourceContext = new EngineResourceContext(this);
            FuncContext = new FuncContext(this);
        }
    }
}
