/*
 * Wraps an INode that may be null; ToString gives the node's absolute path, or an empty string
 * when there is no node.
 */
namespace AnalyzeUI.Engine.Models.Data.Sources
{
    using FileSystem;

    public class SourceFile
    {
        public SourceFile(INode node)
        {
            Node = node;
        }

        public INode Node { get; }

        public override string ToString()
        {
            return Node?.AbsolutePath ?? string.Empty;
        }
    }
}
