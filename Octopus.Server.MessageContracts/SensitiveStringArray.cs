using Octopus.TinyTypes;

namespace Octopus.Server.MessageContracts;

/// <summary>The sensitive values to mask in what is shown or logged.</summary>
public class SensitiveStringArray : TinyType<string[]>
{
    public SensitiveStringArray(string[] value) : base(value)
    {
    }
}
