/*
 * Lists the value types a script function parameter may have.
 */
namespace Octopus.Server.Extensibility.Sashimi.Server.Contracts.ServiceMessages;

public enum ParameterType
{
    String,
    Bool,
    Int
}
