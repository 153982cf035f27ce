// Replacement of LUE's CSV reader and its column attribute.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;

namespace LUE.Convert
{
    /// <summary>
    /// Maps a property to the CSV column headed name, or to the column at index when no header
    /// has that name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class CsvPropertyAttribute : Attribute
    {
        public CsvPropertyAttribute(string name, int index)
        {
            Name = name;
            Index = index;
        }

        public string Name { get; }

        public int Index { get; }
    }
}

namespace LUE.Documents
{
    using LUE.Convert;

    public static class CsvFile
    {
        /// <summary>
        /// Reads a header row, then one T per row; quoted fields may hold commas, doubled quotes and
        /// line breaks. A null encoding reads UTF-8.
        /// </summary>
        public static List<T> Load<T>(string path, Encoding encoding) where T : new()
        {
            var rows = Parse(File.ReadAllText(path, encoding ?? Encoding.UTF8));
            var result = new List<T>();
            if (rows.Count == 0)
            {
                return result;
            }

            var header = rows[0];
            var columns = (from p in typeof(T).GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                           let a = p.GetCustomAttribute<CsvPropertyAttribute>()
                           where a != null
                           let named = string.IsNullOrEmpty(a.Name) ? -1 : header.IndexOf(a.Name)
                           select (Property: p, Column: named >= 0 ? named : a.Index)).ToList();

            foreach (var row in rows.Skip(1))
            {
                var item = new T();
                foreach (var (property, column) in columns)
                {
                    if (column < row.Count)
                    {
                        property.SetValue(item, row[column]);
                    }
                }
                result.Add(item);
            }
            return result;
        }

        private static List<List<string>> Parse(string text)
        {
            var rows = new List<List<string>>();
            var row = new List<string>();
            var field = new StringBuilder();
            var quoted = false;
            for (var i = 0; i < text.Length; i++)
            {
                var c = text[i];
                if (quoted)
                {
                    if (c != '"') field.Append(c);
                    else if (i + 1 < text.Length && text[i + 1] == '"') field.Append(text[++i]);
                    else quoted = false;
                }
                else if (c == '"') quoted = true;
                else if (c == ',')
                {
                    row.Add(field.ToString());
                    field.Clear();
                }
                else if (c == '\n' || c == '\r')
                {
                    if (c == '\r' && i + 1 < text.Length && text[i + 1] == '\n') i++;
                    row.Add(field.ToString());
                    field.Clear();
                    if (row.Count > 1 || row[0].Length > 0) rows.Add(row);
                    row = new List<string>();
                }
                else field.Append(c);
            }
            row.Add(field.ToString());
            if (row.Count > 1 || row[0].Length > 0) rows.Add(row);
            return rows;
        }
    }
}
