namespace Octopus.Server.Extensibility.Sashimi.Server.Contracts.Variables;

/// <summary>The variables of one step, scoped to its action and deployment target.</summary>
public interface IActionAndTargetScopedVariables : IImmutableVariableDictionary
{
}
