/*
 * Built through EndpointDto's protected parameterless constructor. No code here assigns any
 * property, whether inherited or its own, so all of them start at their defaults.
 */
using Octopus.Server.Extensibility.Sashimi.Server.Contracts;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.StartExecution.Endpoints;

public class StepPackageEndpointDto : EndpointDto
{
    public string StepPackageVersion { get; private set; }
    public IReadOnlyCollection<string> AccountIds { get; private set; }
    public string DeploymentTargetTypeId { get; private set; }
}
