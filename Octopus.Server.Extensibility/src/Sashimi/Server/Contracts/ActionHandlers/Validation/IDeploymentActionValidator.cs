using FluentValidation;

namespace Octopus.Server.Extensibility.Sashimi.Server.Contracts.ActionHandlers.Validation;

/// <summary>Adds a step type's rules to the validator that checks each action of a process.</summary>
public interface IDeploymentActionValidator
{
    void AddDeploymentValidationRule(AbstractValidator<DeploymentActionValidationContext> validator);
}
