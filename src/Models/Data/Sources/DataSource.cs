/*
 * Collects record ids from many reports into groups, one per parser key, type and source app, and
 * reads the stored objects back through each group. AddGroup takes a lock; reading, counting and
 * Dispose walk the groups as they stand.
 */
namespace AnalyzeUI.Engine.Models.Data.Sources
{
    using System;
    using System.Collections;
    using System.Collections.Generic;

    public class DataSource : IDisposable
    {
        public DataSource(string packagePath)
        {
            PackagePath = packagePath;
        }

        public string PackagePath { get; }

        private readonly object locked = new object();
        private readonly Hashtable groups = new Hashtable();

        public void AddGroup(Funcs.EngineFileSystemFuncs funcs, string parserKey, string sourceApp, string type, System.Collections.Generic.List<int> ids)
        {
            lock (this.locked)
            {
                DataSourceGroup group;
                // The group key is plain concatenation, so parser p, type T and app a give pTa.
                var parserAppKey = parserKey + type + sourceApp;
                if (this.groups.Contains(parserAppKey) is false)
                {
                    group = new DataSourceGroup(funcs, PackagePath, parserKey, type, sourceApp);
                    this.groups.Add(parserAppKey, group);
                }
                else
                {
                    group = (DataSourceGroup)this.groups[parserAppKey];
                }

                group.AddRange(ids);
            }
        }

        public List<Data> GetAll(bool containsDeleteData = true, bool isClearCache = false)
        {
            var ret = new List<Data>();
            var index = 0;
            // Numbers run 1, 2, 3 across all groups in Hashtable enumeration order, which does not
            // follow the order in which groups were added.
            foreach (DataSourceGroup item in this.groups.Values)
            {
                foreach (var data in item.GetAll(containsDeleteData, isClearCache))
                {
                    ret.Add(new Data(++index, data, item.SourceApp));
                }
            }

            return ret;
        }

        /// <summary>
        /// Counts the distinct ids held in memory without opening storage.
        /// </summary>
        public int FetchCount()
        {
            var ret = 0;
            foreach (DataSourceGroup item in this.groups.Values)
            {
                ret += item.FetchCount();
            }
            return ret;
        }

        /// <summary>
        /// Each group releases only a storage provider it actually opened.
        /// </summary>
        public void Dispose()
        {
            foreach (var group in this.groups.Values)
            {
                ((DataSourceGroup)group).Dispose();
            }
        }
    }
}
