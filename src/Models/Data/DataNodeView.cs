/*
 * Display settings of a node: AllowOpen and IsApp start as true, and FindChainNode sets IsApp and
 * Type.
 */
namespace AnalyzeUI.Engine.Models.Data
{
    using System;

    public class DataNodeView
    {
        public bool AllowOpen { get; set; } = true;

        public bool IsApp { get; set; } = true;

        public DataNodeType Type { get; set; }

        public Type ViewModelType { get; set; }
    }
}
