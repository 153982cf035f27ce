/*
 * An immutable pair of a mounter key and a path, both fixed at construction.
 */
namespace AnalyzeUI.Engine.Models
{
    public class EngineMountData
    {
        public string MounterKey { get; }
        public string Path { get; }

        public EngineMountData(string mounterKey, string path)
        {
            MounterKey = mounterKey;
            Path = path;
        }
    }
}
