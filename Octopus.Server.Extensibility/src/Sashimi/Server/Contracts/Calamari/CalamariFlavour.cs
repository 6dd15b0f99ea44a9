using Octopus.TinyTypes;

namespace Octopus.Server.Extensibility.Sashimi.Server.Contracts.Calamari;

/// <summary>The build of the script runner that a command runs with (see <c>CalamariFlavours</c>).</summary>
public class CalamariFlavour : CaseSensitiveStringTinyType
{
    public CalamariFlavour(string value) : base(value)
    {
    }
}
