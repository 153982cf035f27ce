/*
 * Tracks export progress as a single root entry and forwards each change to the engine context's
 * progress notification.
 */
using System.Collections.ObjectModel;
using AnalyzeUI.Localization;
using LUE.Localization;

namespace AnalyzeUI.Engine.Models
{
    public class EngineResourceContext
    {
        private readonly EngineContext engineContext;
        private bool isCompleted = false;

        public EngineResourceContext(EngineContext engineContext)
        {
            this.engineContext = engineContext;

            // The collection holds only the root entry.
            Progresses = new ObservableCollection<ResourceProgressInfo>{
                RootProgress
            };
        }

        public ObservableCollection<ResourceProgressInfo> Progresses { get; }
        public ResourceProgressInfo RootProgress { get; } = new ResourceProgressInfo
        {
            Header = Lang.Get(LangKey.ExportPackage)
        };
        
        public void OnProgressChanged(int value, int maxValue)
        {
            // After completion, late progress reports are dropped so they cannot pull the value
            // back below MaxValue.
            if (this.isCompleted)
                return;
            RootProgress.Value = value;
            RootProgress.MaxValue = maxValue;

            engineContext.OnProgressChanged();
        }

        public void OnExportCompleted()
        {
            isCompleted = true;
            RootProgress.Status = ProgressStatus.Successful;
            // Value is set to MaxValue so the bar reads full. With Status Successful,
            // ResourceProgressInfo reports 1 anyway.
            RootProgress.Value = RootProgress.MaxValue;

            engineContext.OnProgressChanged();
        }
    }
}
