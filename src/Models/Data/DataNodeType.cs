/*
 * Enumerates kinds of data tree node, including a run of app category kinds from 13 to 33 and a
 * None member at 35 rather than at zero.
 */
namespace AnalyzeUI.Engine.Models.Data;

public enum DataNodeType
{
    /// <summary>
    /// Custom is zero, so an unset DataNodeType field reads as Custom, not None.
    /// </summary>
    Custom = 0,
    App = 1,
    Data = 2,
    Case = 3,
    Package = 4,
    SearchPackage = 5,
    FileSystem = 6,
    FileSystemPath = 7,
    SearchFileSystem = 8,
    ScreenShot = 9,
    Tag = 10,
    TagChild = 11,
    Category = 12,
    AppCategory = 13,
    AppCategory_None = 14,
    AppCategory_Base = 15,
    AppCategory_IM = 16,
    AppCategory_IntlIM = 17,
    AppCategory_Browser = 18,
    AppCategory_Map = 19,
    AppCategory_MailBox = 20,
    AppCategory_Input = 21,
    AppCategory_ECommerce = 22,
    AppCategory_Life = 23,
    AppCategory_Document = 24,
    AppCategory_CloudStorage = 25,
    AppCategory_MediaEntertainment = 26,
    AppCategory_Bill = 27,
    AppCategory_MobileSecurity = 28,
    AppCategory_Finance = 29,
    AppCategory_CloudBackup = 30,
    AppCategory_Note = 31,
    AppCategory_VideoSurveillance = 32,
    AppCategory_SyncAssistant = 33,
    Json = 34,
    None = 35,
    Category_Others = 36
}
