/*
 * Immutable row pairing a stored object with its source app and the number that DataSource.GetAll
 * gives it, starting at 1.
 */
namespace AnalyzeUI.Engine.Models.Data.Sources
{
    public class Data
    {
        public Data(int index, object obj, string sourceApp)
        {
            Index = index;
            Obj = obj;
            SourceApp = sourceApp;
        }

        public int Index { get; }

        public object Obj { get; }

        public string SourceApp { get; }
    }
}
