/*
 * Text fields describing a mounter. Each defaults to an empty string, so none is null unless
 * assigned.
 */
namespace AnalyzeUI.Engine.Models
{
    public class MounterDescription
    {
        public string ExtractTitle { get; set; } = string.Empty;
        public string Description { get; set; } = string.Empty;
        public string ExportWay { get; set; } = string.Empty;
        public string Example { get; set; } = string.Empty;
        public string Notice { get; set; } = string.Empty;
    }
}
