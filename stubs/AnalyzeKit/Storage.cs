// Replacement of AnalyzeKit's storage: the records the engine writes to
// Storage/{parserKey}/{sourceApp}.json, read back through the caller's converters.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AnalyzeKit.Storage.Base;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace AnalyzeKit.Storage.Base
{
    /// <summary>
    /// Turns a stored value into an object of a column type that Newtonsoft cannot make itself.
    /// </summary>
    public abstract class Converter
    {
        public abstract bool CanToDbValue { get; }

        public abstract DbValue ToDbValue(PropertyMapper propertyMapper, object value, IStorageProvider provider);

        public abstract object ToObject(PropertyMapper propertyMapper, DbValue value, Type type, IStorageProvider provider);

        public abstract bool CanConvert(PropertyMapper propertyMapper, Type type);
    }

    /// <summary>
    /// A stored value: the bytes of a base64 cell.
    /// </summary>
    public class DbValue
    {
        public DbValue(byte[] bytes)
        {
            AsBytes = bytes;
        }

        public byte[] AsBytes { get; }
    }

    /// <summary>
    /// The column a value is read for.
    /// </summary>
    public class PropertyMapper
    {
        public PropertyMapper(string name, Type type)
        {
            Name = name;
            Type = type;
        }

        public string Name { get; }

        public Type Type { get; }
    }
}

namespace AnalyzeKit.Storage
{
    public class StorageSetting
    {
        public List<Converter> Converters { get; } = new List<Converter>();

        /// <summary>
        /// Resolves a column type name that Type.GetType does not know; null leaves the value raw.
        /// </summary>
        public Func<string, Type> NoneTypeConverter { get; set; }
    }

    public interface IStorageProvider
    {
        /// <summary>
        /// The table of that model type, read from the file now; null when it has none.
        /// </summary>
        ITableProvider GetTableProvider(string type);

        /// <summary>
        /// The file's UserData as JSON text.
        /// </summary>
        string GetUserData();
    }

    public interface ITableProvider
    {
        IEnumerable<Dictionary<string, object>> Get(IEnumerable<int> ids);

        IEnumerable<Dictionary<string, object>> Where(IEnumerable<int> ids, Action<TableQuery> query);
    }

    /// <summary>
    /// Conditions a record must meet, all of them.
    /// </summary>
    public class TableQuery
    {
        internal List<(string Column, object Value)> Conditions { get; } = new List<(string, object)>();

        public TableQuery Equal(string column, object value)
        {
            Conditions.Add((column, value));
            return this;
        }
    }

    internal sealed class StorageProvider : IStorageProvider
    {
        private readonly string file;
        private readonly StorageSetting setting;

        public StorageProvider(string file, StorageSetting setting)
        {
            this.file = file;
            this.setting = setting ?? new StorageSetting();
        }

        /// <summary>
        /// Date-like strings are read as they are written.
        /// </summary>
        private static readonly JsonSerializerSettings keepStrings = new JsonSerializerSettings { DateParseHandling = DateParseHandling.None };

        private JObject Read() => File.Exists(file) ? JsonConvert.DeserializeObject<JObject>(File.ReadAllText(file), keepStrings) : null;

        public string GetUserData() => Read()?["UserData"]?.ToString() ?? "{}";

        public ITableProvider GetTableProvider(string type)
        {
            if (Read()?["Tables"]?[type] is not JObject table)
            {
                return null;
            }

            var columns = new List<(PropertyMapper Mapper, Converter Converter)>();
            foreach (var column in (table["Columns"] as JObject ?? new JObject()).Properties())
            {
                var typeName = (string)column.Value;
                var columnType = Type.GetType(typeName) ?? setting.NoneTypeConverter?.Invoke(typeName);
                var mapper = new PropertyMapper(column.Name, columnType);
                columns.Add((mapper, columnType == null ? null : setting.Converters.FirstOrDefault(c => c.CanConvert(mapper, columnType))));
            }

            var rows = new List<Dictionary<string, object>>();
            foreach (var row in (table["Rows"] as JObject ?? new JObject()).Properties())
            {
                var record = new Dictionary<string, object> { ["Id"] = int.Parse(row.Name) };
                foreach (var (mapper, converter) in columns)
                {
                    record[mapper.Name] = ToValue(row.Value[mapper.Name], mapper, converter);
                }
                rows.Add(record);
            }
            return new TableProvider(rows);
        }

        private object ToValue(JToken token, PropertyMapper mapper, Converter converter)
        {
            if (token == null || token.Type == JTokenType.Null)
            {
                return null;
            }
            if (converter != null)
            {
                return converter.ToObject(mapper, new DbValue(Convert.FromBase64String((string)token)), mapper.Type, this);
            }
            // Stored model blobs that no converter reads stay as their bytes; unresolved types as stored.
            if (mapper.Type == typeof(FileSystemRuntime.Node) || mapper.Type == typeof(Models.Sources.SourceFile))
            {
                return Convert.FromBase64String((string)token);
            }
            return mapper.Type == null ? token.ToObject<object>() : token.ToObject(mapper.Type);
        }
    }

    internal sealed class TableProvider : ITableProvider
    {
        private readonly List<Dictionary<string, object>> rows;

        public TableProvider(List<Dictionary<string, object>> rows)
        {
            this.rows = rows;
        }

        public IEnumerable<Dictionary<string, object>> Get(IEnumerable<int> ids)
        {
            var set = new HashSet<int>(ids);
            return rows.Where(r => set.Contains((int)r["Id"]));
        }

        public IEnumerable<Dictionary<string, object>> Where(IEnumerable<int> ids, Action<TableQuery> query)
        {
            var conditions = new TableQuery();
            query(conditions);
            return Get(ids).Where(r => conditions.Conditions.All(c => r.TryGetValue(c.Column, out var v) && Equals(v, c.Value)));
        }
    }
}

namespace AnalyzeKit.FileSystemRuntime
{
    /// <summary>
    /// The stored type of a file-system node column; its values are read by the caller's converter.
    /// </summary>
    public class Node
    {
    }
}

namespace AnalyzeKit.Models.Sources
{
    /// <summary>
    /// The stored type of a record's source column; its values are read by the caller's converter.
    /// </summary>
    public class SourceFile
    {
    }
}
