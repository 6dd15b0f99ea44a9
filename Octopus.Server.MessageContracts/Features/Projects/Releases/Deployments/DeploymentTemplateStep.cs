/*
 * One step in a deployment preview, named by action id and action name, with a flag for having no
 * applicable machines.
 */
namespace Octopus.Server.MessageContracts.Features.Projects.Releases.Deployments;

public class DeploymentTemplateStep
{
    public required string ActionId { get; init; }
    public required string ActionName { get; init; }
    public bool HasNoApplicableMachines { get; init; }
}
