/*
 * Defines the path-bearing node contract and a snapshot status whose members each carry a LangKey
 * for LangTypeConverter.
 */
using System.ComponentModel;
using AnalyzeUI.Localization;

namespace AnalyzeUI.Engine.Models.Data.FileSystem;

public interface INode
{
    string AbsolutePath { get; }
}

[TypeConverter(typeof(LangTypeConverter))]
public enum NodeSnapshotStatus
{
    [Localization.Lang(LangKey.NotSnapshot)]
    NotSnapshot,
    
    [Localization.Lang(LangKey.NotCache)]
    NotCache,
    
    [Localization.Lang(LangKey.Cached)]
    Cached
}
