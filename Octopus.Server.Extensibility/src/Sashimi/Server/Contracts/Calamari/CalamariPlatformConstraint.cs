using Octopus.TinyTypes;

namespace Octopus.Server.Extensibility.Sashimi.Server.Contracts.Calamari;

/// <summary>The platform that a script runner command is bound to run on.</summary>
public class CalamariPlatformConstraint : CaseSensitiveStringTinyType
{
    public CalamariPlatformConstraint(string value) : base(value)
    {
    }
}
