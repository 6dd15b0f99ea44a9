/*
 * Whether a variable set holds variables or a script module.
 */
namespace Octopus.Server.MessageContracts.Features.VariableSets;

public enum VariableSetContentType
{
    Variables,
    ScriptModule
}
