/*
 * Holds the MD5 and SHA256 strings that FileSystemNode.GetHash receives; only this assembly can
 * construct it.
 */
namespace AnalyzeUI.Engine.Models.Data.FileSystem
{
    public class NodeHash
    {
        public string MD5 { get; }

        public string SHA256 { get; }

        internal NodeHash(string md5, string sha256)
        {
            this.MD5 = md5;
            this.SHA256 = sha256;
        }
    }
}
