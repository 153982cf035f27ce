/*
 * A bindable progress entry for one mount, holding status, counts, log lines and a progress
 * fraction.
 */
using LUE.Binder;
using System.Dynamic;
using System.Windows.Media.Imaging;

namespace AnalyzeUI.Engine.Models
{
    public class ProgressInfo : Model
    {
        private ProgressStatus status;
        private string header = string.Empty;
        /// <summary>
        /// Starts at 1, the value that a progress of 0 maps to.
        /// </summary>
        private int progressSort = 1;
        private double progress;
        private BitmapImage? icon;
        private int total;
        private int totalRecovery;

        public ProgressStatus Status { get => status; set => SetValue(ref status, value); }
        public string Header { get => header; set => SetValue(ref header, value); }
        public int ProgressSort { get => progressSort; set => SetValue(ref progressSort, value); }
        /// <summary>
        /// Each new Progress recomputes ProgressSort: 0.3 gives 0, 1 or more gives 2, and 0 or a
        /// negative value gives 1. Partly done, not started and finished entries therefore get
        /// distinct sort keys.
        /// </summary>
        public double Progress { get => progress; set => SetValue(ref progress, value,
        () =>
        {
            ProgressSort = value switch
            {
                >= 1 => 2,
                > 0 => 0,
                _ => 1
            };
        }); }
        public BitmapImage? Icon { get => icon; set => SetValue(ref icon, value); }
        public int Total { get => total; set => SetValue(ref total, value); }
        public int TotalRecovery { get => totalRecovery; set => SetValue(ref totalRecovery, value); }
        public ProgressLogCollection Logs { get; } = new ProgressLogCollection();
    }
}
