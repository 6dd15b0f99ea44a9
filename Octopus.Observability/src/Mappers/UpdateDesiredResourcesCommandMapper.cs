/*
 * Converts server-side Kubernetes deployment data into observability message contract objects. The
 * two MapResource overloads build individual desired resources, either from a separate id and
 * details or from a stored resource. MapCommand then wraps a set of those resources with
 * application instance, cluster and version identifiers and a hash salt. Identifiers are unwrapped
 * to strings or raw values. A missing namespace becomes an empty string.
 */
using System.Collections.Generic;
using Octopus.Core.Features.Kubernetes;
using Octopus.Core.Features.Kubernetes.ManifestSanitizers;
using Octopus.Observability.MessageContracts;
using Octopus.Observability.MessageContracts.Features.Kubernetes;
using Octopus.Observability.Models;
using Octopus.Server.MessageContracts.Features.Machines;
using Octopus.Server.MessageContracts.Features.Projects.Releases.Deployments;
using DesiredResource = Octopus.Observability.MessageContracts.DesiredResource;

namespace Octopus.Observability.Mappers;

/// <summary>
/// Holds no state, so each call builds new contract objects from its arguments alone.
/// </summary>
public static class UpdateDesiredResourcesCommandMapper
{
    /// <summary>
    /// The deployment ID is sent as the version, so desired resources are keyed per deployment of
    /// an application instance on a cluster.
    /// </summary>
    public static UpdateDesiredResourcesCommand MapCommand(MessageContracts.Features.Kubernetes.ApplicationInstanceId applicationInstanceId, MachineId machineId, DeploymentId deploymentId, IEnumerable<DesiredResource> desiredResources, HashSalt hashSalt)
    {
        // The application instance id is converted with ToString, while the machine and deployment
        // ids are copied through their Value directly. The braces around desiredResources are a
        // collection initializer: it calls Add with the whole sequence on the command's existing
        // collection instead of assigning a new one.
        return new UpdateDesiredResourcesCommand
        {
            ApplicationInstanceId = new MessageContracts.ApplicationInstanceId
            {
                Value = applicationInstanceId.Value.ToString()
            },
            ClusterId = new MessageContracts.ClusterId
            {
                Value = machineId.Value
            },
            Version = new MessageContracts.Version
            {
                Value = deploymentId.Value
            },
            DesiredResources = { desiredResources },
            HashSalt = hashSalt.Value
        };
    }

    /// <summary>
    /// Builds a desired resource from loose details; the manifest string is passed through
    /// unchanged.
    /// </summary>
    public static DesiredResource MapResource(MessageContracts.Features.Kubernetes.DesiredResourceId desiredResourceId, KubernetesResourceDetails details, string manifest)
    {
        // A null namespace maps to an empty AssumedNamespace, so details with Namespace null
        // produce "" rather than null. The id is converted to a string with ToString.
        return new DesiredResource
        {
            DesiredResourceId = new MessageContracts.DesiredResourceId { Value = desiredResourceId.Value.ToString() },
            ResourceDetails = new DesiredResourceDetails
            {
                Name = details.Name,
                AssumedNamespace = details.Namespace ?? string.Empty,
                GroupVersionKind = new MessageContracts.GroupVersionKind
                {
                    Group = details.Group,
                    Version = details.Version,
                    Kind = details.Kind
                }
            },
            Manifest = new YamlManifest
            {
                Value = manifest
            }
        };
    }

    /// <summary>
    /// Same mapping as the overload above but taken from a stored desired resource; both must stay
    /// in step so the monitoring service sees identical shapes.
    /// </summary>
    public static DesiredResource MapResource(KubernetesDesiredResource kubernetesDesiredResource, string manifest)
    {
        // Both a null KubernetesNamespace and a null value inside it give an empty
        // AssumedNamespace, matching the null handling in the other overload. The name is
        // unwrapped from its value object.
        return new DesiredResource
        {
            DesiredResourceId = new MessageContracts.DesiredResourceId { Value = kubernetesDesiredResource.Id.Value.ToString() },
            ResourceDetails = new DesiredResourceDetails
            {
                Name = kubernetesDesiredResource.Name.Value,
                AssumedNamespace = kubernetesDesiredResource.KubernetesNamespace?.Value ?? string.Empty,
                GroupVersionKind = new MessageContracts.GroupVersionKind
                {
                    Group = kubernetesDesiredResource.GroupVersionKind.Group,
                    Version = kubernetesDesiredResource.GroupVersionKind.Version,
                    Kind = kubernetesDesiredResource.GroupVersionKind.Kind
                }
            },
            Manifest = new YamlManifest
            {
                Value = manifest
            }
        };
    }
}
