/*
 * Defines a positional record that pairs a count with collections of deployment identifiers and
 * resource source identifiers.
 */
using System.Collections.Generic;
using Octopus.Server.MessageContracts.Features.Projects.Releases.Deployments;
using Octopus.Observability.MessageContracts.Features.Kubernetes;

namespace Octopus.Observability.Persistence.Repositories;

/// <summary>
/// Count is stored on its own, so nothing here keeps it equal to either collection's size.
/// </summary>
public record DesiredResourcesAnalyticInformation(int Count, ICollection<DeploymentId> DeploymentIds, ICollection<ResourceSourceId> ResourceSourceIds);
