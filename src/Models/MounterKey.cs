/*
 * Keys for mounters; only None has an explicit value, so every later member's number follows from
 * its position.
 */
namespace AnalyzeUI.Engine.Models;

public enum MounterKey
{
    None = 0,
    AppleTar,
    AppleZip,
    iTunesBackup,
    AdbBakcup,
    AndroidDD,
    AndroidTar,
    AndroidZip,
    SimZip,
    HuaweiFolder,
    Vivo,
    Xiaomi,
    Samsung,
    AndroidFolder,
    Meizu,
    AppleFolder,
    YunOsBackup,
    Oppo,
    MeizuZip,
    AdbBackup,
    SignalBackup,
    CloudFolder
}
