/*
 * Copies a mounter's reported info into display-ready properties, decoding its icon and looking up
 * its description.
 */
using System;
using AnalyzeKit.Proto.Messages;
using AnalyzeUI.Engine.Helpers;
using LUE;
using System.Windows.Media.Imaging;

namespace AnalyzeUI.Engine.Models
{
    public class EngineMounterPlugin
    {
        public string Formats { get; }
        public string Name { get; }
        public string Version { get; }
        public BitmapImage Icon { get; }
        public string Platform { get; }
        public string Key { get; }
        public MounterDescription MounterDescription { get; }

        public EngineMounterPlugin(MounterInfo mounterInfo)
        {
            Key = mounterInfo.Key;
            Formats = mounterInfo.Formats;
            Name = mounterInfo.Name;
            Version = mounterInfo.Version;
            Platform = mounterInfo.Platform;
            // Falls back to the default image when the icon bytes do not load.
            Icon = ByteStringHelper.LoadBitmapImage(mounterInfo.Icon) ?? Resource.AsBitmapImage(@"Resources\Default.png");
            // Only the part of Key before the first '@' is used: "abc@2" looks up "abc", and a key
            // without '@' is used whole.
            MounterDescription = MounterHelper.GetDescription(Platform, Key.Split('@')[0]);
        }
    }
}
