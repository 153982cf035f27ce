/*
 * Builds the localized text shown for a file-source mounter, chosen by a platform name and a
 * mounter key. GetDescription routes on the platform string to one of three lookups. Each lookup
 * compares the key with MounterKey names via ToString and fills ExtractTitle, Description and
 * ExportWay from Lang, plus Example for a few keys. A key that a platform does not list falls to
 * the shared Auto texts. A platform that is not listed gets a description with no field set here.
 */
using AnalyzeUI.Engine.Models;
using AnalyzeUI.Localization;

using LUE.Localization;

namespace AnalyzeUI.Engine.Helpers;

public static class MounterHelper
{
    /// <summary>
    /// The switch is exact and case-sensitive: "android" or "IOS" match no case and return the
    /// untouched description from the first line, not the Auto texts.
    /// </summary>
    public static MounterDescription GetDescription(string platform, string key)
    {
        // Only the default branch returns this instance. Every listed platform replaces it with
        // the one its lookup builds.
        MounterDescription description = new MounterDescription();

        switch (platform)
        {
            case "Android":
                description = GetAndroidDescription(key);
                break;
            case "iOS":
                description = GetIosDescription(key);
                break;
            case "Cloud":
                description = GetCloudDescription(key);
                break;
            default:
                break;
        }

        return description;
    }

    /// <summary>
    /// Four keys are checked in turn. key.Equals compares ordinally and case-sensitively, so a key
    /// in different case falls to the Auto texts, and a null key throws NullReferenceException
    /// before any branch runs.
    /// </summary>
    private static MounterDescription GetIosDescription(string key)
    {
        MounterDescription description = new MounterDescription();

        // AppleFolder is the only iOS key that also fills Example. For the other keys, Example
        // keeps whatever MounterDescription starts with.
        if (key.Equals(MounterKey.AppleFolder.ToString()))
        {
            description.ExtractTitle = Lang.Get(LangKey.FileSourceMounterAppleFolder_ExtractTitle);
            description.Description = Lang.Get(LangKey.FileSourceMounterAppleFolder_Description);
            description.ExportWay = Lang.Get(LangKey.FileSourceMounterAppleFolder_ExportWay);
            description.Example = Lang.Get(LangKey.FileSourceMounterAppleFolder_Example);
        }
        else if (key.Equals(MounterKey.AppleTar.ToString()))
        {
            description.ExtractTitle = Lang.Get(LangKey.FileSourceMounterAppleTar_ExtractTitle);
            description.Description = Lang.Get(LangKey.FileSourceMounterAppleTar_Description);
            description.ExportWay = Lang.Get(LangKey.FileSourceMounterAppleTar_ExportWay);
        }
        else if (key.Equals(MounterKey.AppleZip.ToString()))
        {
            description.ExtractTitle = Lang.Get(LangKey.FileSourceMounterAppleZip_ExtractTitle);
            description.Description = Lang.Get(LangKey.FileSourceMounterAppleZip_Description);
            description.ExportWay = Lang.Get(LangKey.FileSourceMounterAppleZip_ExportWay);
        }
        else if (key.Equals(MounterKey.iTunesBackup.ToString()))
        {
            description.ExtractTitle = Lang.Get(LangKey.FileSourceMounteriTunesBackup_ExtractTitle);
            description.Description = Lang.Get(LangKey.FileSourceMounteriTunesBackup_Description);
            description.ExportWay = Lang.Get(LangKey.FileSourceMounteriTunesBackup_ExportWay);
        }
        else
        {
            // This fallback also catches Android or Cloud keys passed under iOS. The same three
            // Auto strings close the Android and Cloud lookups too.
            description.ExtractTitle = Lang.Get(LangKey.FileSourceMounterAuto_ExtractTitle);
            description.Description = Lang.Get(LangKey.FileSourceMounterAuto_Description);
            description.ExportWay = Lang.Get(LangKey.FileSourceMounterAuto_ExportWay);
        }

        // Each call builds and returns a new object, and nothing is cached between calls.
        return description;
    }

    /// <summary>
    /// Walks thirteen keys in order and takes the first equal one. For example, AndroidZip fails
    /// the first twelve comparisons and gets the AndroidZip texts.
    /// </summary>
    private static MounterDescription GetAndroidDescription(string key)
    {
        MounterDescription description = new MounterDescription();

        // Each branch reads Lang entries whose LangKey names repeat the MounterKey name. A new key
        // therefore needs both a MounterKey member and matching LangKey entries before a branch
        // here can use it.
        if (key.Equals(MounterKey.AndroidDD.ToString()))
        {
            description.ExtractTitle = Lang.Get(LangKey.FileSourceMounterAndroidDD_ExtractTitle);
            description.Description = Lang.Get(LangKey.FileSourceMounterAndroidDD_Description);
            description.ExportWay = Lang.Get(LangKey.FileSourceMounterAndroidDD_ExportWay);
        }
        else if (key.Equals(MounterKey.YunOsBackup.ToString()))
        {
            description.ExtractTitle = Lang.Get(LangKey.FileSourceMounterYunOsBackup_ExtractTitle);
            description.Description = Lang.Get(LangKey.FileSourceMounterYunOsBackup_Description);
            description.ExportWay = Lang.Get(LangKey.FileSourceMounterYunOsBackup_ExportWay);
        }
        else if (key.Equals(MounterKey.Oppo.ToString()))
        {
            // This branch, the two after it and the AndroidFolder branch are the only Android ones
            // that set Example. A caller showing Example must allow for it being left unset for
            // every other key.
            description.ExtractTitle = Lang.Get(LangKey.FileSourceMounterOppo_ExtractTitle);
            description.Description = Lang.Get(LangKey.FileSourceMounterOppo_Description);
            description.ExportWay = Lang.Get(LangKey.FileSourceMounterOppo_ExportWay);
            description.Example = Lang.Get(LangKey.FileSourceMounterOppo_Example);
        }
        else if (key.Equals(MounterKey.Vivo.ToString()))
        {
            description.ExtractTitle = Lang.Get(LangKey.FileSourceMounterVivo_ExtractTitle);
            description.Description = Lang.Get(LangKey.FileSourceMounterVivo_Description);
            description.ExportWay = Lang.Get(LangKey.FileSourceMounterVivo_ExportWay);
            description.Example = Lang.Get(LangKey.FileSourceMounterVivo_Example);
        }
        else if (key.Equals(MounterKey.Xiaomi.ToString()))
        {
            description.ExtractTitle = Lang.Get(LangKey.FileSourceMounterXiaomi_ExtractTitle);
            description.Description = Lang.Get(LangKey.FileSourceMounterXiaomi_Description);
            description.ExportWay = Lang.Get(LangKey.FileSourceMounterXiaomi_ExportWay);
            description.Example = Lang.Get(LangKey.FileSourceMounterXiaomi_Example);
        }
        else if (key.Equals(MounterKey.Meizu.ToString()))
        {
            description.ExtractTitle = Lang.Get(LangKey.FileSourceMounterMeizu_ExtractTitle);
            description.Description = Lang.Get(LangKey.FileSourceMounterMeizu_Description);
            description.ExportWay = Lang.Get(LangKey.FileSourceMounterMeizu_ExportWay);
        }
        else if (key.Equals(MounterKey.MeizuZip.ToString()))
        {
            description.ExtractTitle = Lang.Get(LangKey.FileSourceMounterMeizuZip_ExtractTitle);
            description.Description = Lang.Get(LangKey.FileSourceMounterMeizuZip_Description);
            description.ExportWay = Lang.Get(LangKey.FileSourceMounterMeizuZip_ExportWay);
        }
        else if (key.Equals(MounterKey.AdbBackup.ToString()))
        {
            description.ExtractTitle = Lang.Get(LangKey.FileSourceMounterAdbBackup_ExtractTitle);
            description.Description = Lang.Get(LangKey.FileSourceMounterAdbBackup_Description);
            description.ExportWay = Lang.Get(LangKey.FileSourceMounterAdbBackup_ExportWay);
        }
        else if (key.Equals(MounterKey.AndroidFolder.ToString()))
        {
            description.ExtractTitle = Lang.Get(LangKey.FileSourceMounterAndroidFolder_ExtractTitle);
            description.Description = Lang.Get(LangKey.FileSourceMounterAndroidFolder_Description);
            description.ExportWay = Lang.Get(LangKey.FileSourceMounterAndroidFolder_ExportWay);
            description.Example = Lang.Get(LangKey.FileSourceMounterAndroidFolder_Example);
        }
        else if (key.Equals(MounterKey.HuaweiFolder.ToString()))
        {
            description.ExtractTitle = Lang.Get(LangKey.FileSourceMounterHuaweiFolder_ExtractTitle);
            description.Description = Lang.Get(LangKey.FileSourceMounterHuaweiFolder_Description);
            description.ExportWay = Lang.Get(LangKey.FileSourceMounterHuaweiFolder_ExportWay);
        }
        else if (key.Equals(MounterKey.SignalBackup.ToString()))
        {
            description.ExtractTitle = Lang.Get(LangKey.FileSourceMounterSignalBackup_ExtractTitle);
            description.Description = Lang.Get(LangKey.FileSourceMounterSignalBackup_Description);
            description.ExportWay = Lang.Get(LangKey.FileSourceMounterSignalBackup_ExportWay);
        }
        else if (key.Equals(MounterKey.AndroidTar.ToString()))
        {
            description.ExtractTitle = Lang.Get(LangKey.FileSourceMounterAndroidTar_ExtractTitle);
            description.Description = Lang.Get(LangKey.FileSourceMounterAndroidTar_Description);
            description.ExportWay = Lang.Get(LangKey.FileSourceMounterAndroidTar_ExportWay);
        }
        else if (key.Equals(MounterKey.AndroidZip.ToString()))
        {
            description.ExtractTitle = Lang.Get(LangKey.FileSourceMounterAndroidZip_ExtractTitle);
            description.Description = Lang.Get(LangKey.FileSourceMounterAndroidZip_Description);
            description.ExportWay = Lang.Get(LangKey.FileSourceMounterAndroidZip_ExportWay);
        }
        else
        {
            // Any key not listed above, including iOS or Cloud keys passed under Android, gets the
            // Auto texts.
            description.ExtractTitle = Lang.Get(LangKey.FileSourceMounterAuto_ExtractTitle);
            description.Description = Lang.Get(LangKey.FileSourceMounterAuto_Description);
            description.ExportWay = Lang.Get(LangKey.FileSourceMounterAuto_ExportWay);
        }

        return description;
    }

    /// <summary>
    /// Cloud recognizes only CloudFolder and AppleZip. AppleZip here reads the CloudAppleZip
    /// LangKey entries rather than the ones the iOS lookup uses, so the same key shows different
    /// text per platform.
    /// </summary>
    private static MounterDescription GetCloudDescription(string key)
    {
        MounterDescription description = new MounterDescription();

        // CloudFolder is the only Cloud key that sets Example.
        if (key.Equals(MounterKey.CloudFolder.ToString()))
        {
            description.ExtractTitle = Lang.Get(LangKey.FileSourceMounterCloudFolder_ExtractTitle);
            description.Description = Lang.Get(LangKey.FileSourceMounterCloudFolder_Description);
            description.ExportWay = Lang.Get(LangKey.FileSourceMounterCloudFolder_ExportWay);
            description.Example = Lang.Get(LangKey.FileSourceMounterCloudFolder_Example);
        }
        else if (key.Equals(MounterKey.AppleZip.ToString()))
        {
            description.ExtractTitle = Lang.Get(LangKey.FileSourceMounterCloudAppleZip_ExtractTitle);
            description.Description = Lang.Get(LangKey.FileSourceMounterCloudAppleZip_Description);
            description.ExportWay = Lang.Get(LangKey.FileSourceMounterCloudAppleZip_ExportWay);
        }
        else
        {
            description.ExtractTitle = Lang.Get(LangKey.FileSourceMounterAuto_ExtractTitle);
            description.Description = Lang.Get(LangKey.FileSourceMounterAuto_Description);
            description.ExportWay = Lang.Get(LangKey.FileSourceMounterAuto_ExportWay);
        }

        return description;
    }
}
