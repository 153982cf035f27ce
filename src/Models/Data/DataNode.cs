/*
 * A tree node model in which each node owns its child collection, reaches upward through Parent,
 * and carries Context, Parser, View and Loading helpers created with it. Changes to Total and
 * TotalRecovery are pushed up the Parent chain, so every ancestor's count moves by the same amount
 * as its descendant's. GetNodeFullName builds a slash-separated path by recursing up to the root.
 */
using System;
using System.Threading.Tasks;

using LUE.Binder;
using LUE.Interfaces;

using System.Windows.Media.Imaging;

namespace AnalyzeUI.Engine.Models.Data
{
    public class DataNode : Model, IAsyncTreeNode
    {
        private string header      = string.Empty;
        private BitmapImage? icon;
        private bool isExpanded    = true;
        private int total;
        private int totalRecovery;
        private DataNodeCommand? command;

        public string Id { get; internal set; }
        public DataNode? Parent { get; set; }
        public DataNodeCollection Nodes { get; }

        public DataNodeContext Context { get; } = new DataNodeContext();
        public DataNodeParser Parser { get; } = new DataNodeParser();
        public DataNodeView View { get; } = new DataNodeView();
        public DataNodeLoading Loading { get; } = new DataNodeLoading();

        public DataNode()
        {
            // The child collection is given this node, so the children it creates get this node as
            // Parent and inherit its EngineContext.
            Nodes = new DataNodeCollection(this);
        }

        public EngineContext? EngineContext { get; internal set; }

        public string Header
        {
            get => header;
            set => SetValue(ref header, value);
        }
        public BitmapImage? Icon
        {
            get => icon;
            set => SetValue(ref icon, value);
        }
        public int       Total
        {
            get => total;
            set
            {
                // The difference is taken before SetValue stores the new value. The callback adds
                // it to the parent, whose own setter does the same, so a child going from 3 to 5
                // adds 2 to its parent and to every ancestor above it.
                var offset = value - total;
                SetValue(ref total, value, () =>
                {
                    if (Parent != null)
                    {
                        Parent.Total += offset;
                    }
                });
            }
        }
        public int       TotalRecovery
        {
            get => totalRecovery;
            set
            {
                // Uses the same upward propagation as Total, applied to the recovery count.
                var offset = value - totalRecovery;
                SetValue(ref totalRecovery, value, () =>
                {
                    if (Parent != null)
                    {
                        Parent.TotalRecovery += offset;
                    }
                });
            }
        }
        public bool      IsExpanded
        {
            get => isExpanded;
            set => SetValue(ref isExpanded, value);
        }
        public int       Priority   { get; set; }
        public DataNodeCommand? Command
        {
            get => command;
            set => SetValue(ref command, value);
        }
        
        public string NodeName => Header;
        public string GetNodeFullName() =>
            Parent == null ? NodeName : (Parent.GetNodeFullName() + "/" + NodeName).TrimStart('/');

        public Task OnExpandAsync()
        {
            // Expanding loads nothing. A node's children are only what has already been added to
            // Nodes.
            return Task.CompletedTask;
        }
    }
}
