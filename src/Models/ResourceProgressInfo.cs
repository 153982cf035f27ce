/*
 * A bindable progress entry whose Progress is computed from Value, MaxValue and Status. Each of
 * those setters raises the change notification for Progress.
 */
using LUE;
using LUE.Binder;

namespace AnalyzeUI.Engine.Models
{
    public class ResourceProgressInfo : Model
    {
        private string header = string.Empty;
        private int valueField;
        private int maxValue;
        private ProgressStatus status;

        public string Header { get => header; set => SetValue(ref header, value); }
        public int Value { get => valueField; set => SetValue(ref valueField, value, () =>
        {
            OnPropertyChanged(nameof(Progress));
        }); }
        public int MaxValue { get => maxValue; set => SetValue(ref maxValue, value, () =>
        {
            OnPropertyChanged(nameof(Progress));
        }); }
        public double Progress { get
         {
             // A finished or failed entry always reads 1.
             if (Status == ProgressStatus.Successful || Status == ProgressStatus.Failed)
                return 1;

             if (Value <= 0 || MaxValue <= 0)
                 return 0;

             // Otherwise this is a plain ratio: 30 of 120 gives 0.25. Zero or negative inputs have
             // already returned 0 above.
             return (double)Value / MaxValue;
         } }
        public ProgressStatus Status { get => status; set => SetValue(ref status, value, () =>
        {
            OnPropertyChanged(nameof(Progress));
        }); }
    }
}
