/*
 * Adds log lines through a background-priority dispatcher post, so a line appears in the list only
 * after AddLog returns.
 */
using System.Collections.ObjectModel;
using System.Windows.Threading;
using LUE;

namespace AnalyzeUI.Engine.Models
{
    public class ProgressLogCollection : ObservableCollection<ProgressLog>
    {
        public void AddLog(ProgressLog progressLog)
        {
            MyApp.InvokeAsync(
            () =>
            {
                this.Add(progressLog);
            }, DispatcherPriority.Background);
        }
    }
}
