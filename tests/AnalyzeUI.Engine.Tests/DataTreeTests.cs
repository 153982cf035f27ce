using System.Linq;
using AnalyzeUI.Engine.Models.Data;
using Xunit;

namespace AnalyzeUI.Engine.Tests;

public class DataTreeTests
{
    [Fact]
    public void TotalsAddUpThroughTheParents()
    {
        var root = new DataNode();
        var app = root.Nodes.Find("app", 0, _ => { });
        var table = app.Nodes.Find("table", 0, _ => { });

        table.Total = 5;
        table.TotalRecovery = 2;
        // Setting Total again replaces the earlier 5 rather than adding to it, so app counts 8 + 4
        // = 12 and the root gets the same 12.
        table.Total = 8;
        app.Nodes.Find("other", 1, _ => { }).Total = 4;

        Assert.Equal(12, app.Total);
        Assert.Equal(12, root.Total);
        // TotalRecovery goes up to the root separately from Total.
        Assert.Equal(2, root.TotalRecovery);
    }

    [Fact]
    public void FindKeepsOneNodePerIdInPriorityThenHeaderOrder()
    {
        var root = new DataNode();
        var runs = 0;
        root.Nodes.Find("b", 1, n => { n.Header = "beta"; runs++; });
        root.Nodes.Find("a", 1, n => n.Header = "Alpha");
        root.Nodes.Find("c", 0, n => n.Header = "zeta");
        // A second Find for an existing id gives back that node: the set-up action does not run
        // and the priority stays 1, not the 0 asked for.
        var again = root.Nodes.Find("b", 0, n => runs++);

        Assert.Equal(1, runs);
        Assert.Equal(1, again.Priority);
        Assert.Same(root, again.Parent);
        // Priority 0 comes first, then priority 1 by header, so "Alpha" comes before "beta".
        Assert.Equal(new[] { "zeta", "Alpha", "beta" }, root.Nodes.Select(n => n.Header));
    }

    [Fact]
    public void NoneDataAndAppNodesStartCollapsed()
    {
        var root = new DataNode();
        DataNode Make(DataNodeType type) => root.Nodes.Find(type.ToString(), 0, n => n.View.Type = type);

        Assert.False(Make(DataNodeType.None).IsExpanded);
        Assert.False(Make(DataNodeType.Data).IsExpanded);
        Assert.False(Make(DataNodeType.App).IsExpanded);
        // Of these four types, only Json starts expanded.
        Assert.True(Make(DataNodeType.Json).IsExpanded);
    }
}
