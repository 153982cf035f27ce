// Stand-in for the analysis engine process: the parser service. It reads the JSON record files
// that each parser manifest names, writes the package's Storage and Snapshot.json and reports
// over the parser callbacks.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using AnalyzeKit.Factory.Snapshot;
using AnalyzeKit.Proto;
using AnalyzeKit.Proto.Messages;
using Google.Protobuf.WellKnownTypes;
using Grpc.Core;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using static AnalyzeKit.Proto.Messages.Log.Types;
using static AnalyzeKit.Proto.Messages.Progress.Types;

namespace AnalyzeEngine
{
    public class ParserGreeter : AnalyzeParserGreeter.AnalyzeParserGreeterBase
    {
        private static readonly object snapshotLock = new object();
        private readonly Engine engine;
        private CancellationTokenSource cancellation = new CancellationTokenSource();

        public ParserGreeter(Engine engine)
        {
            this.engine = engine;
        }

        /// <summary>
        /// Answers at once; the keys are parsed one after another in the background.
        /// </summary>
        public override Task<Empty> Run(RunParsersRequest request, ServerCallContext context)
        {
            cancellation = new CancellationTokenSource();
            var token = cancellation.Token;
            _ = Task.Run(() => RunAsync(request, token));
            return Task.FromResult(new Empty());
        }

        public override Task<Empty> Stop(StopParsersRequest request, ServerCallContext context)
        {
            cancellation.Cancel();
            return Task.FromResult(new Empty());
        }

        private async Task RunAsync(RunParsersRequest request, CancellationToken token)
        {
            var options = request.Options;
            using var status = engine.ParserActions.ProgressStatusChange();
            using var log = engine.ParserActions.LogOutput();
            try
            {
                CopyLocalizations(options.PackageDir);
                foreach (var key in request.Keys)
                {
                    // Progress 0 at the start and 100 at the end, whatever the end, on a stream of
                    // the key's own that is completed and awaited before its final status.
                    using var progress = engine.ParserActions.ProgressValueChange();
                    await progress.RequestStream.WriteAsync(new ValueChangeRequest { Key = key, ProgressValue = 0 });
                    var end = PluginStatus.Exception;
                    var parser = engine.Find("Parser", key);
                    if (token.IsCancellationRequested || parser == null)
                    {
                        var reason = parser == null ? $"unknown parser {key}" : $"parser {key} was stopped";
                        await log.RequestStream.WriteAsync(new LogOutputRequest { Key = key, LogType = LogType.Error, Msg = reason });
                    }
                    else
                    {
                        await status.RequestStream.WriteAsync(new StatusChangeRequest { Key = key, PluginStatus = PluginStatus.Starting });
                        try
                        {
                            await ParseAsync(parser, options, progress.RequestStream, token);
                            await log.RequestStream.WriteAsync(new LogOutputRequest { Key = key, LogType = LogType.Info, Msg = $"parser {key} finished" });
                            end = PluginStatus.Finished;
                        }
                        catch (Exception ex)
                        {
                            Engine.Log($"parser {key}: {ex}");
                            await log.RequestStream.WriteAsync(new LogOutputRequest { Key = key, LogType = LogType.Error, Msg = ex.Message });
                        }
                    }
                    await progress.RequestStream.WriteAsync(new ValueChangeRequest { Key = key, ProgressValue = 100 });
                    await progress.RequestStream.CompleteAsync();
                    await progress.ResponseAsync;
                    await status.RequestStream.WriteAsync(new StatusChangeRequest { Key = key, PluginStatus = end });
                }
            }
            finally
            {
                await status.RequestStream.CompleteAsync();
                await log.RequestStream.CompleteAsync();
                await Task.WhenAll(status.ResponseAsync, log.ResponseAsync);
            }
        }

        /// <summary>
        /// One parser: each table over each mounted file system, then the storage file, the
        /// DataNotify stream (completed before returning) and Snapshot.json.
        /// </summary>
        private async Task ParseAsync(Manifest parser, SetParserOptions options, IClientStreamWriter<ValueChangeRequest> progress, CancellationToken token)
        {
            var ruleFile = string.IsNullOrEmpty(parser.RuleFile) ? string.Empty : Path.GetFullPath(Path.Combine(parser.Folder, parser.RuleFile));
            var tables = new JObject();
            var items = new List<SnapshotItem>();
            var done = 0;
            foreach (var table in parser.Tables)
            {
                token.ThrowIfCancellationRequested();
                var (rows, item) = ReadTable(table, options);
                item.Key = parser.Key;
                item.SourceApp = parser.Name;
                item.RuleFilePath = ruleFile;
                tables[table.Type] = rows;
                items.Add(item);
                await progress.WriteAsync(new ValueChangeRequest { Key = parser.Key, ProgressValue = ++done * 100.0 / parser.Tables.Count });
            }
            token.ThrowIfCancellationRequested();

            var icon = parser.IconBytes();
            var storage = new JObject
            {
                ["UserData"] = new JObject { ["SourceApp"] = parser.Name, ["Icon"] = icon.IsEmpty ? null : icon.ToBase64() },
                ["Tables"] = tables
            };
            var storageFile = Path.Combine(options.PackageDir, "Storage", parser.Key, parser.Name + ".json");
            Directory.CreateDirectory(Path.GetDirectoryName(storageFile));
            File.WriteAllText(storageFile, storage.ToString());

            using (var notify = engine.ParserActions.DataNotify())
            {
                foreach (var item in items)
                {
                    var request = new DataNotifyRequest { Key = item.Key, SourceApp = item.SourceApp, ModelType = item.ModelType, Total = item.Total, TotalRecovery = item.TotalRecovery, RuleFilePath = item.RuleFilePath, RulePath = item.RulePath };
                    request.Ids.AddRange(item.Ids);
                    await notify.RequestStream.WriteAsync(request);
                }
                await notify.RequestStream.CompleteAsync();
                await notify.ResponseAsync;
            }

            lock (snapshotLock)
            {
                var file = Path.Combine(options.PackageDir, "Snapshot.json");
                var snapshot = File.Exists(file) ? JsonConvert.DeserializeObject<SnapshotFile>(File.ReadAllText(file)) : new SnapshotFile();
                snapshot.Items.RemoveAll(x => x.Key == parser.Key);
                snapshot.Items.AddRange(items);
                File.WriteAllText(file, JsonConvert.SerializeObject(snapshot, Formatting.Indented));
            }
        }

        /// <summary>
        /// The records of every file named table.File in the file systems of options: deleted ones
        /// only with Recovery, repeated ones not with Deduplication; ids 1.. with Deleted and
        /// Source columns.
        /// </summary>
        private (JObject Table, SnapshotItem Item) ReadTable(TableManifest table, SetParserOptions options)
        {
            var columns = new JObject();
            var rows = new JObject();
            var seen = new List<JObject>();
            var item = new SnapshotItem { ModelType = table.Type, RulePath = table.RulePath };
            foreach (var fsIndex in options.FsIndexes)
            {
                var mount = engine.Mount(fsIndex);
                if (mount == null) continue;
                foreach (var file in Engine.Files(mount.Root).Where(f => Path.GetFileName(f) == table.File))
                {
                    foreach (var record in JsonConvert.DeserializeObject<JArray>(File.ReadAllText(file), Engine.KeepStrings).OfType<JObject>())
                    {
                        var deleted = (bool?)record["Deleted"] ?? false;
                        if ((deleted && !options.Recovery) || (options.Deduplication && seen.Any(x => JToken.DeepEquals(x, record))))
                        {
                            continue;
                        }
                        seen.Add(record);

                        var row = new JObject();
                        foreach (var property in record.Properties().Where(p => p.Name != "Deleted" && p.Name != "Source"))
                        {
                            if (property.Value.Type != JTokenType.Null)
                            {
                                // A value that does not fit the column's type makes it a text column.
                                var type = ColumnType(property.Value.Type);
                                columns[property.Name] = columns[property.Name] == null || (string)columns[property.Name] == type ? type : "System.String";
                            }
                            // Arrays and objects are stored as their JSON text.
                            row[property.Name] = property.Value is JContainer ? property.Value.ToString(Formatting.None) : property.Value;
                        }
                        row["Deleted"] = deleted;
                        row["Source"] = Convert.ToBase64String(SourceBlob(fsIndex, Engine.ToFsPath(mount.Root, file)));
                        var id = ++item.Total;
                        rows[id.ToString()] = row;
                        item.Ids.Add(id);
                        if (deleted) item.TotalRecovery++;
                    }
                }
            }
            columns["Deleted"] = "System.Boolean";
            columns["Source"] = "AnalyzeKit.Models.Sources.SourceFile";
            return (new JObject { ["Columns"] = columns, ["Rows"] = rows }, item);
        }

        private static string ColumnType(JTokenType type) => type switch
        {
            JTokenType.Boolean => "System.Boolean",
            JTokenType.Integer => "System.Int64",
            JTokenType.Float => "System.Double",
            _ => "System.String"
        };

        /// <summary>
        /// A source blob of kind 0 (file) holding a node of kind 0 (file-system node).
        /// </summary>
        private static byte[] SourceBlob(int fsIndex, string path)
        {
            using var stream = new MemoryStream();
            using (var writer = new BinaryWriter(stream, Encoding.UTF8))
            {
                writer.Write(0);
                writer.Write(0);
                writer.Write(fsIndex);
                writer.Write(path);
            }
            return stream.ToArray();
        }

        private void CopyLocalizations(string packageDir)
        {
            foreach (var dir in engine.PluginDirs.Select(d => Path.Combine(d, "Localizations")).Where(Directory.Exists))
            {
                foreach (var csv in Directory.GetFiles(dir, "*.csv"))
                {
                    Engine.Copy(csv, Path.Combine(packageDir, "Localizations", Path.GetFileName(csv)));
                }
            }
        }
    }
}
