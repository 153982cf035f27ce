/*
 * Represents one case that groups several package contexts under a single case root node, along
 * with the dialog host and region manager those contexts share. OpenContext fills in a context's
 * identity and then adds it through the collection. CloseContextAsync removes only finished
 * contexts, and when nothing stays open it clears the region manager, replaces it with a new one
 * and resets the root node.
 */
using AnalyzeUI.Engine.Models.Data;
using LUE;
using LUE.Controls;
using LUE.Navigator.Region;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Threading;

namespace AnalyzeUI.Engine.Models
{
    public class EngineContextManager
    {
        public EngineContextCollection Contexts { get; }

        public DataNode RootNode { get; } = new DataNode
        {
            Icon = Resource.AsBitmapImage(@"Resources\Node\Case.png"),
            View = { Type = DataNodeType.Case },
        };
        /// <summary>
        /// Constructed through MyApp.Invoke at Background dispatcher priority, then shared by every
        /// context added to this case.
        /// </summary>
        public LightDialogHost DialogHost { get; } = MyApp.Invoke(() => new LightDialogHost(), DispatcherPriority.Background);
        public RegionManager RegionManager { get; private set; } = new RegionManager();

        public EngineContextManager()
        {
            Contexts = new EngineContextCollection(this);
            // The node collection has the case root as its only top-level item; packages sit
            // beneath it.
            Nodes = new DataNodeCollection(RootNode)
            {
                RootNode
            };
        }

        public bool IsOpenView { get; set; }

        /// <summary>
        /// A case counts as open while its view flag is set or while any package context remains.
        /// </summary>
        public bool IsOpen => IsOpenView || Contexts.Count > 0;

        public string Id
        {
            get => RootNode.Context.Get<string>("caseId");
            set => RootNode.Context.Set("caseId", value);
        }

        public string Name
        {
            get => RootNode.Header;
            set => RootNode.Header = value;
        }
        public DataNodeCollection Nodes { get; }

        public void OpenContext(string packageId, string packageName, string packagePath, bool isSnapshot, EngineContext context)
        {
            // Identity is set before Add, so the root node already carries the package id and name
            // when it is attached to the case tree.
            context.Id = packageId;
            context.PackagePath = packagePath;
            context.Name = packageName;
            context.IsSnapshot = isSnapshot;
            Contexts.Add(context);
        }

        public async Task CloseContextAsync(EngineContext context)
        {
            // Closing is skipped while the view is open or the package is still working, so an
            // unfinished package stays attached.
            if (IsOpenView) return;
            if (context.TotalProgress < 1) return;
            Contexts.Remove(context);
            await context.CloseAsync().ConfigureAwait(false);
            // Shared state is torn down only after the last context has been removed and the view
            // flag is clear.
            if (IsOpen) return;
            await MyApp.InvokeAsync(() => RegionManager.Clear(), DispatcherPriority.Background).ConfigureAwait(false);
            RegionManager = new RegionManager();
            RootNode.Nodes.Clear();
            RootNode.Total = 0;
            RootNode.TotalRecovery = 0;
        }

        public async Task CloseAsync()
        {
            // The view flag must be cleared first, otherwise each CloseContextAsync call would
            // return at once; packages still working are left open.
            IsOpenView = false;
            var contexts = Contexts.ToArray();
            foreach (var context in contexts)
                await CloseContextAsync(context).ConfigureAwait(false);
        }
    }
}
