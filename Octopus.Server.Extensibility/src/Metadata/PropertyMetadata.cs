namespace Octopus.Server.Extensibility.Metadata
{
    /// <summary>
    /// Describes one setting an extension adds to a form: its name, value type and how to show it.
    /// </summary>
    public class PropertyMetadata
    {
        public string Name { get; set; } = string.Empty;
        public string Type { get; set; } = string.Empty;
        public DisplayInfo DisplayInfo { get; set; } = new();
    }
}
