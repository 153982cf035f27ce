/*
 * Receives mount events for each mounter key and path pair and mirrors them in two places, both
 * keyed by GetKey: a ProgressInfo in Progresses and a file-system DataNode under the data
 * context's file-system node. A mount goes through OnMounting, then any number of
 * OnMountProgressChanged and OnMountLog calls, then OnMounted. OnRestored marks unfinished entries
 * as failed. Once the average mount progress reaches 1, the interception service is notified. The
 * class also supplies passwords, through a replaceable delegate or a dialog.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using AnalyzeKit.Proto.Messages;
using LUE;
using LUE.Dialogs;
using LUE.IO;
using LUE.Logging;
using AnalyzeUI.Engine.Models.Data;
using AnalyzeUI.Engine.Services;
using AnalyzeUI.Engine.Views;
using AnalyzeUI.Engine.Interfaces;
using Log = LUE.Logging.Log;
using LUE.Localization;

namespace AnalyzeUI.Engine.Models
{
    public class EngineMountContext
    {
        private readonly EngineContext engineContext;
        private readonly EngineService engineService;
        private readonly IEngineDataInterceptionService engineDataInterceptionService;
        private DataNode RootNode => engineContext.DataContext.RootNode;
        /// <summary>
        /// Filled only through SetFsIndex, with one index per mount key; a repeated key overwrites
        /// the earlier index.
        /// </summary>
        private readonly Dictionary<string, int> fsIndexes = new Dictionary<string, int>();

        public EngineMountContext(EngineContext engineContext, EngineService engineService, IEngineDataInterceptionService engineDataInterceptionService)
        {
            this.engineContext = engineContext;
            this.engineService = engineService;
            this.engineDataInterceptionService = engineDataInterceptionService;
        }

        public ProgressInfoCollection Progresses { get; } = new ProgressInfoCollection();
        public List<MountResultInfo> MountResultInfos { get; } = new List<MountResultInfo>();
        
        /// <summary>
        /// For mounter key "k" and path "/d/x" the key is "k(/d/x)". The same key names both the
        /// progress entry and the tree node.
        /// </summary>
        private static string GetKey(string mounterKey, string path) => $"{mounterKey}({path})";

        private DataNode FindFileSystemNode(string mounterKey, string path)
        {
            // All file-system nodes get priority 0, so they sort by header only. The init callback
            // runs only when the node is first created: the icon comes from the plugin whose Key
            // matches, else the snapshot image, and the header is the path's file name.
            return engineContext.DataContext.FindFilesystemNode().Nodes.Find(GetKey(mounterKey, path), 0, node =>
            {
                node.View.Type = DataNodeType.FileSystemPath;
                node.Icon = engineService.MounterPlugins?.FirstOrDefault(x => x.Key == mounterKey)?.Icon
                            ?? Resource.AsBitmapImage(@"Resources\Node\Snapshot.png");
                node.Header = PathExtensions.GetFileName(path);
            });
        }

        public Func<string, string, Task<string>>? GetPasswordFuncAsync { get; set; }

        public async Task<string> GetPasswordAsync(string mounterKey, string path)
        {
            if (GetPasswordFuncAsync != null)
            {
                return await GetPasswordFuncAsync(mounterKey, path).ConfigureAwait(false);
            }

            var dialog = await LightDialog.ShowAsync(engineContext.DialogHost, new PasswordDialog_Model(path)).ConfigureAwait(false);
            await dialog.WaitCloseAsync().ConfigureAwait(false);

            if (!dialog.Result)
            {
                // Cancelling returns a one-character string holding a null character. This keeps
                // it apart from the empty string returned when the dialog is confirmed with no
                // password.
                return "\0";
            }

            return dialog.Password ?? string.Empty;
        }

        public void OnMounting(string mounterKey, string path)
        {
            var progressInfo = Progresses.FindProgressInfo(GetKey(mounterKey, path));
            progressInfo.Icon = engineService.MounterPlugins?.FirstOrDefault(x => x.Key == mounterKey)?.Icon;
            progressInfo.Header = path;
            progressInfo.Status = ProgressStatus.Working;

            // The node is created here if needed, so it shows a loading state before any progress
            // arrives.
            FindFileSystemNode(mounterKey, path).Loading.IsLoading = true;
        }

        public void OnMounted(string mounterKey, string path, int index, int total, bool isError, string message)
        {
            var progressInfo = Progresses.FindProgressInfo(GetKey(mounterKey, path));
            progressInfo.Status = isError ? ProgressStatus.Failed : ProgressStatus.Successful;
            progressInfo.Total = total;

            if (!string.IsNullOrWhiteSpace(message))
            {
                progressInfo.Logs.AddLog(new ProgressLog(isError ? LogLevel.Error : LogLevel.Info, message));
            }

            var node = FindFileSystemNode(mounterKey, path);
            node.Loading.IsError = isError;
            node.Loading.IsLoading = false;
            node.Total = total;
            node.Context.Get("fsIndex", () => index);


            // Every call appends a result, so repeated OnMounted calls for one key leave several
            // entries.
            MountResultInfos.Add(new MountResultInfo(mounterKey, path, index, total, isError, message));

            // This relies on progress reported earlier through OnMountProgressChanged, since this
            // method does not set Progress. With two mounts at 1 and 0.5 the average is 0.75 and
            // nothing is signalled. Once both reach 1, each later call signals again.
            if (Progresses.TotalProgress >= 1)
            {
                engineDataInterceptionService.OnMounted(engineContext);
            }

            Progresses.OnTotalChanged();
        }

        public void OnMountProgressChanged(string mounterKey, string path, double progress)
        {
            var progressInfo = Progresses.FindProgressInfo(GetKey(mounterKey, path));
            // Mounters report percent, so 45 becomes 0.45, the scale used by ProgressInfo and
            // TotalProgress.
            progressInfo.Progress = progress / 100;
            
            FindFileSystemNode(mounterKey, path).Loading.Progress = progressInfo.Progress;

            engineContext.OnProgressChanged();
            Progresses.OnTotalChanged();
        }

        public void OnMountLog(string mounterKey, string path, AnalyzeKit.Proto.Messages.Log.Types.LogType messageType, string message)
        {
            var progressInfo = Progresses.FindProgressInfo(GetKey(mounterKey, path));
            var logs = progressInfo.Logs;
            // Warn and Error map across; every other log type is logged at Info.
            var level = messageType switch
            {
                AnalyzeKit.Proto.Messages.Log.Types.LogType.Warn => LogLevel.Warn,
                AnalyzeKit.Proto.Messages.Log.Types.LogType.Error => LogLevel.Error,
                _ => LogLevel.Info,
            };

            logs.AddLog(new ProgressLog(level, message));
        }

        public void OnRestored()
        {
            foreach (var item in Progresses)
            {
                // Entries still Working or never started are counted as failed once the session is
                // restored.
                if (item.Status != ProgressStatus.Successful)
                {
                    item.Status = ProgressStatus.Failed;
                }
            }

            // Called regardless of the statuses, unlike OnMounted, which waits for full progress.
            engineDataInterceptionService.OnMounted(engineContext);
        }

        public void SetFsIndex(string mounterKey, string path, int index)
         => fsIndexes[GetKey(mounterKey, path)] = index;
        public int[] GetFsIndexes() => fsIndexes.Values.ToArray();
    }
}
