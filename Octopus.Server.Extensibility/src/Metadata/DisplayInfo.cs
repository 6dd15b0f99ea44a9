/*
 * How one setting is shown: its label and descriptions, whether it is required, when it applies,
 * and which options it offers.
 */
namespace Octopus.Server.Extensibility.Metadata
{
    public class DisplayInfo
    {
        public string? Label { get; set; }
        public string? Description { get; set; }
        public string? ExtendedDescription { get; set; }
        public bool Required { get; set; }
        public PropertyApplicability? PropertyApplicability { get; set; }
        public OptionsMetadata? Options { get; set; }
    }
}
