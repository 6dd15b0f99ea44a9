using Octopus.Variables;

namespace Octopus.Server.Extensibility.Sashimi.Server.Contracts.Variables;

/// <summary>A variable that an endpoint or step contributes to a deployment.</summary>
public class Variable
{
    public Variable(string name, string? value) : this(name, value, VariableType.String)
    {
    }

    public Variable(string name, string? value, VariableType type)
    {
        Name = name;
        Value = value;
        Type = type;
    }

    public string Name { get; }
    public string? Value { get; }
    public VariableType Type { get; }

    /// <summary>When set, the variable does not replace a value that is already there.</summary>
    public bool OnlyIfNotPresent { get; private set; }

    public Variable IfNotPresent()
    {
        OnlyIfNotPresent = true;
        return this;
    }
}
