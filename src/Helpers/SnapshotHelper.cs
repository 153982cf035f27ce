/*
 * Opens a snapshot package on a thread-pool thread, either to check that it can be read or to
 * replay its stored data notifications into an engine context. Both methods report the outcome as
 * a string instead of throwing. Success gives an empty string, an incompatible version or missing
 * snapshot gives the exception message, and any other error gives the full exception text.
 */
using AnalyzeKit.Factory;

using AnalyzeUI.Engine.Models;

using LUE.Logging;

using System;
using System.Threading.Tasks;

namespace AnalyzeUI.Engine.Helpers;

public static class SnapshotHelper
{
    public static Task<string> CheckSnapshotAsync(string packagePath)
    {
        return Task.Run(() =>
        {
            try
            {
                // Only construction is tested: the provider is disposed at once and no items are
                // read.
                using var provider = AnalyzeKitFactory.CreateSnapshotProvider(packagePath);
            }
            catch (AnalyzeKit.Version.VersionNotCompatibleException ex)
            {
                return ex.Message;
            }
            catch (AnalyzeKit.Factory.Snapshot.SnapshotNotFountException ex)
            {
                return ex.Message;
            }
            catch (Exception ex)
            {
                return ex.ToString();
            }

            return string.Empty;
        });
    }

    public static Task<string> LoadSnapshotAsync(EngineContext engineContext)
    {
        return Task.Run(() =>
        {
            try
            {
                using var provider = AnalyzeKitFactory.CreateSnapshotProvider(engineContext.PackagePath);
                // Each item goes to AnalyzeContext first, then to DataContext with the same
                // arguments. If enumeration fails midway, items already sent stay delivered and
                // the error string is returned.
                foreach (var item in provider.Get())
                {
                    engineContext.AnalyzeContext.OnDataNotify(item.Key, item.SourceApp, item.ModelType,
                        item.Ids, item.Total, item.TotalRecovery, item.RuleFilePath, item.RulePath);
                    engineContext.DataContext.OnDataNotify(item.Key, item.SourceApp, item.ModelType,
                        item.Ids, item.Total, item.TotalRecovery, item.RuleFilePath, item.RulePath);
                }
            }
            catch (AnalyzeKit.Version.VersionNotCompatibleException ex)
            {
                Log.Error("EngineMounterFuncs.LoadSnapshotAsync 快照版本不支持", ex);
                return ex.Message;
            }
            catch (AnalyzeKit.Factory.Snapshot.SnapshotNotFountException ex)
            {
                Log.Error("EngineMounterFuncs.LoadSnapshotAsync 未找到快照", ex);
                return ex.Message;
            }
            catch (Exception ex)
            {
                Log.Error("EngineMounterFuncs.LoadSnapshotAsync", ex);
                return ex.ToString();
            }

            return string.Empty;
        });
    }
}
