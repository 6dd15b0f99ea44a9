namespace Octopus.Server.MessageContracts;

/// <summary>
/// A step or action property as the API carries it: a plain Value, or, when IsSensitive, a
/// SensitiveValue.
/// </summary>
public class PropertyValueResource
{
    public bool IsSensitive { get; set; }
    public string? Value { get; set; }
    public SensitiveValue? SensitiveValue { get; set; }
}
