/*
 * An INode that only carries a package path, a source app and a path, with no file access of its
 * own; NodeConverter builds it for stored node tag 1, and ToString gives the path.
 */
namespace AnalyzeUI.Engine.Models.Data.FileSystem
{
    public class NetworkNode : INode
    {
        public string PackagePath { get; }

        public string SourceApp { get; }

        public string AbsolutePath { get; }

        public NetworkNode(string packagePath, string sourceApp, string absolutePath)
        {
            PackagePath = packagePath;
            SourceApp = sourceApp;
            AbsolutePath = absolutePath;
        }

        public override string ToString()
        {
            return AbsolutePath;
        }
    }
}
