/*
 * A SourceFile that also names a table; SourcesConverter builds it for stored kind 1.
 */
namespace AnalyzeUI.Engine.Models.Data.Sources
{
    using FileSystem;

    public class SourceDatabase : SourceFile
    {
        public SourceDatabase(INode node, string table) : base(node)
        {
            Table = table;
        }

        public string Table { get; }
    }
}
