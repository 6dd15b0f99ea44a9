namespace Octopus.Server.MessageContracts;

/// <summary>
/// A secret as the API carries it: a client sends NewValue to set it; HasValue tells whether one
/// is set, without the secret itself being sent back.
/// </summary>
public class SensitiveValue
{
    public bool HasValue { get; set; }
    public string? NewValue { get; set; }
}
