/*
 * Holds the distinct record ids of one parser, type and source app, and reads their objects from a
 * table of a storage provider that AnalyzeKitFactory opens on first use. The storage setting
 * registers NodeConverter and SourcesConverter so stored node and source values can be read back.
 * Clearing the cache removes an opened provider and sets up fresh lazies, so the next read opens
 * storage again.
 */
namespace AnalyzeUI.Engine.Models.Data.Sources
{
    using AnalyzeKit.Factory;
    using AnalyzeKit.Storage;
    using System;
    using System.Collections.Generic;

    public class DataSourceGroup : IDisposable
    {
        public DataSourceGroup(Funcs.EngineFileSystemFuncs funcs, string packagePath, string parserKey, string type, string sourceApp)
        {
            this.packagePath = packagePath;
            this.parserKey = parserKey;
            this.type = type;
            SourceApp = sourceApp;

            this.storageSetting = new StorageSetting()
            {
                Converters =
                {
                    new NodeConverter(funcs, packagePath),
                    new SourcesConverter(funcs, packagePath)
                },
                NoneTypeConverter = new(typeName =>
                {
                    // Unknown type names are resolved only when they name System.Uri; anything
                    // else returns null.
                    if (!typeName.StartsWith("System.Uri,"))
                        return null;
                    return typeof(System.Uri);
                })
            };

            // Nothing is opened here; storage opens on the first GetAll.
            InitDataProvider(true);
        }

        private readonly string packagePath;
        private readonly string parserKey;
        private readonly string type;
        private readonly StorageSetting storageSetting;
        private Lazy<ITableProvider> tableProvider;
        private Lazy<IStorageProvider> storageProvider;
        private readonly HashSet<int> ids = new HashSet<int>();

        public string SourceApp { get; }

        /// <summary>
        /// Replaces both lazies so the next access opens storage again; on a later init Dispose first
        /// removes the earlier provider, if opened.
        /// </summary>
        private void InitDataProvider(bool isFirstInit)
        {
            if (!isFirstInit) Dispose();

            this.storageProvider = new Lazy<IStorageProvider>(() => AnalyzeKitFactory.CreateStorageProvider(packagePath, parserKey, SourceApp, storageSetting));
            // The storageProvider field is read only when this lazy is first evaluated, so it uses
            // whichever provider lazy is current at that moment.
            this.tableProvider = new Lazy<ITableProvider>(() => this.storageProvider.Value.GetTableProvider(type));
        }

        public List<object> GetAll(bool containsDeleteData = true, bool isClearCache = false)
        {
            if (isClearCache)
            {
                InitDataProvider(false);
            }

            // Reading Value opens storage and the table; a null table throws with the type,
            // package path, key and source app.
            if (this.tableProvider?.Value is null) throw new System.Exception($"tableProvider({this.type}) 为空!\npackage path={this.packagePath}\nkey={this.parserKey}\nsourceApp={this.SourceApp}");

            // Without deleted data, only rows whose Deleted field is false are returned; otherwise
            // every held id is fetched.
            return containsDeleteData is false
                ? new List<object>(this.tableProvider.Value.Where(this.ids, query => query.Equal("Deleted", false)))
                : new List<object>(this.tableProvider.Value.Get(this.ids));
        }

        public void AddRange(List<int> items)
        {
            // The HashSet drops duplicate ids, so an id reported twice counts once.
            foreach (var item in items)
            {
                this.ids.Add(item);
            }
        }

        public int FetchCount()
        {
            return this.ids.Count;
        }

        public void Dispose()
        {
            if (this.storageProvider?.IsValueCreated == true)
            {
                AnalyzeKit.Factory.AnalyzeKitFactory.RemoveStorageProvider(this.storageProvider.Value);
            }
        }
    }
}
