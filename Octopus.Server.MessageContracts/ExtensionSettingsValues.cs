namespace Octopus.Server.MessageContracts;

/// <summary>The settings one extension keeps on a project or an environment.</summary>
public class ExtensionSettingsValues
{
    public ExtensionSettingsValues(string extensionId, object? values)
    {
        ExtensionId = extensionId;
        Values = values;
    }

    public string ExtensionId { get; }
    public object? Values { get; }
}
