/*
 * Immutable report of one mount step, carrying the mounter key, the path, Index and Total
 * counters, an error flag and a message, all fixed in the constructor.
 */
namespace AnalyzeUI.Engine.Models.Data
{
    public sealed class MountResultInfo
    {
        public MountResultInfo(string mounterKey, string path, int index, int total, bool isError, string message)
        {
            MounterKey = mounterKey;
            this.Path = path;
            this.Index = index;
            this.Total = total;
            this.IsError = isError;
            this.Message = message;
        }

        public string MounterKey { get; }

        public string Path { get; }

        public int Index { get; }

        public int Total { get; }

        public bool IsError { get; }

        public string Message { get; }
    }
}
