/*
 * Carries the ArgoCD custom properties of an action in a start-execution message: the known
 * gateways, the applications, and a list of applications marked undeployable, each paired with a
 * gateway.
 */
namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.StartExecution.ActionCustomProperties;

public class ArgoCDActionCustomPropertiesDto(
    ExecutionsArgoCDGatewayDto[] gateways,
    ExecutionsArgoCDApplicationDto[] applications,
    (ExecutionsArgoCDApplicationDto application, ExecutionsArgoCDGatewayDto gateway)[] undeployableApplications) : ExecutionActionCustomPropertiesDto
{
    public ExecutionsArgoCDGatewayDto[] Gateways { get; } = gateways;
    public ExecutionsArgoCDApplicationDto[] Applications { get; } = applications;
    /// <summary>
    /// Each tuple pairs one application with one gateway; the array is kept exactly as passed to
    /// the constructor.
    /// </summary>
    public (ExecutionsArgoCDApplicationDto application, ExecutionsArgoCDGatewayDto gateway)[] UndeployableApplications = undeployableApplications;
}
