using Octopus.TinyTypes;

namespace Octopus.Server.Extensibility.Sashimi.Server.Contracts.Actions.Templates;

/// <summary>The kind of input a template parameter shows (a package, an account, …).</summary>
public class ControlType(string value) : CaseInsensitiveStringTinyType(value)
{
    public static readonly ControlType Package = new("Package");
}
