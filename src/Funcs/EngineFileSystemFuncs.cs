/*
 * Wraps the engine's file-system gRPC service and turns its proto nodes into FileSystemNode models
 * for the UI. Listing, single-node lookup and hash requests all go through one client built on a
 * channel the caller owns. Every node passes through ToFilesystemNode, which maps the enums and
 * the timestamps. It also hands the same client to each created node.
 */
using AnalyzeKit.Proto;
using AnalyzeKit.Proto.Messages;
using AnalyzeUI.Engine.Models.Data.FileSystem;
using Grpc.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace AnalyzeUI.Engine.Funcs
{
    public class EngineFileSystemFuncs
    {
        private readonly AnalyzeFileSystemGreeter.AnalyzeFileSystemGreeterClient fileSystemGreeter;
        public EngineFileSystemFuncs(Channel channel)
        {
            fileSystemGreeter = new AnalyzeFileSystemGreeter.AnalyzeFileSystemGreeterClient(channel);
        }

        /// <summary>
        /// Sends a child-node request and discards the reply, so callers only learn whether the
        /// call completed.
        /// </summary>
        public async Task GetFsNodesAsync(int fsIndex, string path)
        {
            await fileSystemGreeter.GetChildNodesAsync(new GetChildNodesRequest() { FsIndex = fsIndex, AbsolutePath = path });
        }

        /// <summary>
        /// Blocking call; a null node in the reply gives a null result.
        /// </summary>
        public FileSystemNode GetNode(string packagePath, int fsIndex, string path)
        {
            var response = fileSystemGreeter.GetNode(new GetNodeRequest()
            {
                FsIndex = fsIndex,
                AbsolutePath = path,
            });

            return ToFilesystemNode(response.Node, packagePath);
        }

        /// <summary>
        /// Children are sorted by the numeric value of their type enum, then by name. When
        /// isOnlyDirectory is set, only Directory nodes are kept, and null conversions are always
        /// dropped.
        /// </summary>
        public async Task<List<FileSystemNode>> GetFileSystemNodesAsync(string packagePath, int fsIndex, string path, bool isOnlyDirectory)
        {
            List<FileSystemNode> items = new List<FileSystemNode>();
            var response = await fileSystemGreeter.GetChildNodesAsync(new GetChildNodesRequest() { FsIndex = fsIndex, AbsolutePath = path });

            var nodes = response.Nodes;
            foreach (var node in from a in nodes orderby a.Type, a.Name select a)
            {
                if (isOnlyDirectory)
                {
                    if (node.Type == NodeType.Directory)
                    {
                        var fsNode = ToFilesystemNode(node, packagePath);
                        if (fsNode != null)
                        {
                            items.Add(fsNode);
                        }
                    }
                }
                else
                {
                    var fsNode = ToFilesystemNode(node, packagePath);
                    if (fsNode != null)
                    {
                        items.Add(fsNode);
                    }
                }
            }

            return items;
        }

        /// <summary>
        /// Blocking call; the md5 and sha256 flags choose which digests the engine is asked for.
        /// </summary>
        public GetFileSystemHashResponse GetFileSystemHash(int fsIndex, bool md5, bool sha256)
        {
            return fileSystemGreeter.GetFileSystemHash(new GetFileSystemHashRequest()
            {
                FsIndex = fsIndex,
                MD5 = md5,
                SHA256 = sha256
            });
        }

        private FileSystemNode ToFilesystemNode(Node node, string packagePath)
        {
            if (node == null)
            {
                return null;
            }

            Models.Data.FileSystem.NodeSnapshotStatus status;
            FileSystemNodeType nodeType;

            // Maps the status across by enum name; if the name has no match, TryParse leaves
            // status at the enum's default value.
            Enum.TryParse(node.SnapshotStatus.ToString(), out status);

            switch (node.Type)
            {
                case NodeType.Unknow: nodeType = FileSystemNodeType.UnKnow; break;
                case NodeType.Directory: nodeType = FileSystemNodeType.Directory; break;
                case NodeType.File: nodeType = FileSystemNodeType.File; break;
                case NodeType.Link: nodeType = FileSystemNodeType.Link; break;
                case NodeType.Embedded: nodeType = FileSystemNodeType.Embedded; break;
                case NodeType.Attach: nodeType = FileSystemNodeType.Attach; break;
                default: nodeType = FileSystemNodeType.UnKnow; break;
            }

            // Times are read as DateTime ticks, and zero or negative means no time. For example, 0
            // gives null, while 630000000000000000 gives a date in the year 1997.
            DateTime? creationTime = node.CreationTime <= 0 ? null : new DateTime(node.CreationTime);
            DateTime? modifyTime = node.ModifiedTime <= 0 ? null : new DateTime(node.ModifiedTime);

            // The client is passed to the node, so a node can make further engine calls of its
            // own.
            return new FileSystemNode(fileSystemGreeter, packagePath, node.FsIndex, node.Name, nodeType, node.Size, node.AbsolutePath, node.LocalPath, creationTime, modifyTime, status);
        }
    }
}
