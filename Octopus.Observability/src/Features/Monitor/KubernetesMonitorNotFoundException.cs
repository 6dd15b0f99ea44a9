/*
 * Exception for a deployment target that has no associated Kubernetes monitor. The private
 * constructor forces creation through the factory, which puts the target id in the message and
 * attaches a troubleshooting help link.
 */
using System;
using Octopus.Server.MessageContracts.Features.Machines;
using Octopus.Shared.Links;

namespace Octopus.Observability.Features.Monitor;

public sealed class KubernetesMonitorNotFoundException : Exception
{
    private KubernetesMonitorNotFoundException(string  message) : base(message)
    {
        HelpLink = OctoLink.Create("K8sMonitorNotFoundTroubleshooting");
    }

    public static KubernetesMonitorNotFoundException ForDeploymentTarget(MachineId deploymentTargetId)
    {
        return new KubernetesMonitorNotFoundException($"We couldn’t find a Kubernetes monitor associated with the deployment target ({deploymentTargetId}) that deployed this resource");
    }
}
