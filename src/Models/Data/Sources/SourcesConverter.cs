/*
 * Reads stored source values back into SourceFile or SourceDatabase objects for properties whose
 * type name is AnalyzeKit.Models.Sources.SourceFile, using its own NodeConverter for the embedded
 * node; writing is not supported.
 */
namespace AnalyzeUI.Engine.Models.Data.Sources
{
    using AnalyzeKit.Storage;
    using AnalyzeKit.Storage.Base;
    using AnalyzeUI.Engine.Models.Data.FileSystem;
    using System;
    using System.IO;
    using System.Text;

    public class SourcesConverter : Converter
    {
        public SourcesConverter(Funcs.EngineFileSystemFuncs funcs, string packagePath)
        {
            // The inner converter shares the funcs and package path but keeps its own source-app
            // cache.
            this.nodeConverter = new NodeConverter(funcs, packagePath);
        }

        private readonly NodeConverter nodeConverter;

        [ThreadStatic]
        private static MemoryStream stream;

        [ThreadStatic]
        private static BinaryReader reader;

        public override bool CanToDbValue => false;

        public override DbValue ToDbValue(PropertyMapper propertyMapper, object value, IStorageProvider provider)
        {
            throw new NotSupportedException();
        }

        public override object ToObject(PropertyMapper propertyMapper, DbValue value, Type type, IStorageProvider provider)
        {
            var data = value.AsBytes;
            if (data is null || data.Length == 0) return null;

            if (stream is null)
            {
                stream = new MemoryStream();
                reader = new BinaryReader(stream, Encoding.UTF8);
            }
            stream.SetLength(0);
            stream.Write(data, 0, data.Length);
            stream.Seek(0, SeekOrigin.Begin);

            var kind = reader.ReadInt32();
            // A kind with no bytes after it means no source, returned as a SourceFile without a
            // node rather than as null.
            if (reader.BaseStream.Position == reader.BaseStream.Length)
            {
                return new SourceFile(null);
            }

            switch (kind)
            {
                // Kind 0 is followed directly by a node, for example Int32 0, Int32 0, Int32 index
                // and a string path for a file-system node; a node that cannot be read yields
                // null.
                case 0:
                    var node = this.nodeConverter.ToNode(reader, provider);
                    return node is not null ? new SourceFile(node) : null;
                case 1:
                    // Kind 1 puts the table name before the node, and the result keeps a null node
                    // instead of failing.
                    var table = reader.ReadString();
                    return new SourceDatabase(this.nodeConverter.ToNode(reader, provider), table);
                default:
                    return null;
            }
        }

        public override bool CanConvert(PropertyMapper propertyMapper, Type type)
        {
            return type.FullName == "AnalyzeKit.Models.Sources.SourceFile";
        }
    }
}
