/*
 * Represents one entry of a mounted file system, identified by its file-system index and absolute
 * path, with metadata fixed in the constructor. Export and hashing go through the remote
 * file-system client, and each request sends the index and path. ExportToTargetAsync first tries a
 * plain local copy when the entry already has a local file.
 */
namespace AnalyzeUI.Engine.Models.Data.FileSystem
{
    using AnalyzeKit.Proto;
    using LUE.IO;
    using System;
    using System.Threading.Tasks;

    public class FileSystemNode : INode
    {
        private readonly AnalyzeFileSystemGreeter.AnalyzeFileSystemGreeterClient greeter;

        public string PackagePath { get; }

        public int FsIndex { get; }

        public string Name { get; }

        /// <summary>
        /// Names beginning with a dot, such as .config, count as hidden.
        /// </summary>
        public bool IsHide => Name.StartsWith(".");

        public FileSystemNodeType Type { get; }

        public long Size { get; }

        public string AbsolutePath { get; }

        public string LocalPath { get; }

        public DateTime? CreationTime { get; }

        public DateTime? ModifiedTime { get; }

        public NodeSnapshotStatus SnapshotStatus { get; }

        public FileSystemNode(
            AnalyzeFileSystemGreeter.AnalyzeFileSystemGreeterClient greeter,
            string packagePath,
            int fsIndex,
            string name,
            FileSystemNodeType type,
            long size,
            string absolutePath, string localPath,
            DateTime? creationTime, DateTime? modifiedTime,
            NodeSnapshotStatus snapshotStatus)
        {
            this.PackagePath = packagePath;
            this.FsIndex = fsIndex;
            this.Name = name;
            this.Type = type;
            this.Size = size;
            this.AbsolutePath = absolutePath;
            this.LocalPath = localPath;
            this.CreationTime = creationTime;
            this.ModifiedTime = modifiedTime;
            this.SnapshotStatus = snapshotStatus;

            this.greeter = greeter;
        }

        /// <summary>
        /// Directories have no extension; for anything else the extension is taken from Name.
        /// </summary>
        public string Extension => Type != FileSystemNodeType.Directory ? Name.GetExtension() : string.Empty;

        public async Task ExportAsync()
        {
            await this.greeter.ExportAsync(new ExportRequest() { FsIndex = FsIndex, AbsolutePath = AbsolutePath });
        }

        public async Task ExportToTargetAsync(string targetPath)
        {
            // When a local file exists, it is copied directly instead of asking the remote client.
            if (this.LocalPath.FileExists())
            {
                var folder = targetPath.GetFolder();
                var filename = targetPath.GetFileNameWithoutExtension();
                var extension = targetPath.GetExtension();
                // Picks a free name by numbering: if out\a.txt exists, it tries out\a(1).txt, then
                // out\a(2).txt, always building from the original base name.
                var index = 1;
                while (targetPath.FileExists())
                {
                    var name = $"{filename}({index}){extension}";
                    targetPath = folder.Combine(name);
                    index++;
                }
                this.LocalPath.CopyFile(targetPath);
            }
            else
            {
                // Without a local file, the remote client is given targetPath as it is, and no
                // renaming happens on this side.
                await this.greeter.ExportToTargetAsync(new ExportToTargetRequest() { FsIndex = FsIndex, AbsolutePath = AbsolutePath, TargetPath = targetPath });
            }
        }

        public NodeHash GetHash(bool md5, bool sha256)
        {
            // This is a blocking call; the two flags choose which hashes to request, and NodeHash
            // keeps both response fields as returned.
            var response = this.greeter.GetNodeHash(new GetNodeHashRequest() { FsIndex = this.FsIndex, AbsolutePath = this.AbsolutePath, MD5 = md5, SHA256 = sha256 });
            return new NodeHash(response.MD5, response.SHA256);
        }

        public override string ToString()
        {
            return AbsolutePath;
        }
    }
}
