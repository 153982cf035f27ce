/*
 * Kinds of file system node; the numbers are explicit and not contiguous.
 */
namespace AnalyzeUI.Engine.Models.Data.FileSystem;

public enum FileSystemNodeType
{
    UnKnow = 0,

    Directory = 1,

    File = 2,

    Link = 3,

    Embedded = 8,

    Attach = 99
}
