// Stand-in for Octopus.Data (a library of the product's maker, not served): a secret string, kept apart from plain strings so that it is not shown or logged as one.
namespace Octopus.Data.Model;

public class SensitiveString : System.IEquatable<SensitiveString>
{
    public SensitiveString(string value)
    {
        Value = value;
    }

    public string Value { get; }

    public bool Equals(SensitiveString? other) => other is not null && other.Value == Value;

    public override bool Equals(object? obj) => Equals(obj as SensitiveString);

    public override int GetHashCode() => Value.GetHashCode();

    public override string ToString() => "********";
}
