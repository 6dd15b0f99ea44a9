using System.Collections.Generic;

namespace Octopus.Server.Extensibility.Metadata
{
    /// <summary>
    /// The values a setting may take, by value and display name.
    /// </summary>
    public class OptionsMetadata
    {
        public string? SelectMode { get; set; }
        public Dictionary<string, string> Values { get; set; } = new();
    }
}
