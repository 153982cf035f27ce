/*
 * Reads stored node values back into INode objects for properties whose type name is
 * AnalyzeKit.FileSystemRuntime.Node; writing is not supported. The bytes start with an Int32 tag.
 * Tag 0 is followed by an Int32 file-system index and a string path, resolved through the
 * file-system functions. Tag 1 is followed by a string path that becomes a NetworkNode.
 * SourcesConverter reuses ToNode on its own reader.
 */
namespace AnalyzeUI.Engine.Models.Data.Sources
{
    using AnalyzeKit.Storage;
    using AnalyzeKit.Storage.Base;
    using AnalyzeUI.Engine.Models.Data.FileSystem;
    using Newtonsoft.Json.Linq;
    using System;
    using System.IO;
    using System.Text;

    public class NodeConverter : Converter
    {
        public NodeConverter(Funcs.EngineFileSystemFuncs funcs, string packagePath)
        {
            this.funcs = funcs;
            this.packagePath = packagePath;
        }

        private readonly Funcs.EngineFileSystemFuncs funcs;
        private readonly string packagePath;
        private string sourceApp;

        /// <summary>
        /// Each thread has its own buffer and reader, reused across calls; ThreadStatic fields
        /// start as null on every thread, hence the null check in ToObject.
        /// </summary>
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
            // Clearing and rewinding the buffer keeps bytes from a longer earlier value out of
            // this read.
            stream.SetLength(0);
            stream.Write(data, 0, data.Length);
            stream.Seek(0, SeekOrigin.Begin);

            return ToNode(reader, provider);
        }

        public override bool CanConvert(PropertyMapper propertyMapper, Type type)
        {
            return type.FullName == "AnalyzeKit.FileSystemRuntime.Node";
        }

        internal INode ToNode(BinaryReader currentReader, IStorageProvider provider)
        {
            // At least five bytes must remain: a buffer holding only the 4-byte tag gives null,
            // since position 0 plus 4 is not below length 4.
            if (currentReader.BaseStream.Position + 4 >= currentReader.BaseStream.Length) return null;

            switch (currentReader.ReadInt32())
            {
                case 0: //FileSystemNode
                    var fsIndex = currentReader.ReadInt32();
                    // Returns null when no file-system functions were supplied.
                    return funcs?.GetNode(this.packagePath, fsIndex, currentReader.ReadString());
                case 1: //NetworkNode
                    // The source app is read once from the provider's user data and cached in this
                    // converter; a null result is looked up again on the next call.
                    return new NetworkNode(this.packagePath, sourceApp ?? (sourceApp = GetSourceApp(provider)), currentReader.ReadString());
                default:
                    return null;
            }
        }

        private static string GetSourceApp(IStorageProvider provider)
        {
            // User data must parse as JSON; a missing SourceApp entry gives null.
            var userData = JToken.Parse(provider.GetUserData());
            var sourceAppJToken = userData["SourceApp"];
            if (sourceAppJToken is null)
                return null;
            return sourceAppJToken.Value<string>();
        }
    }
}
