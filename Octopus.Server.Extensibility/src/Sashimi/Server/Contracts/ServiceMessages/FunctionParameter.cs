/*
 * Describes one script function parameter by its value type alone.
 */
namespace Octopus.Server.Extensibility.Sashimi.Server.Contracts.ServiceMessages;

public class FunctionParameter
{
    public FunctionParameter(ParameterType type)
    {
        Type = type;
    }

    public ParameterType Type { get; }
}
