/*
 * Holds two lists, PromoteTo and TenantPromotions, each defaulting to empty so readers can
 * enumerate them without a null check.
 */
using System.Collections.Generic;
using Octopus.Server.MessageContracts.Features.Projects.Releases.Deployments;

namespace Octopus.Server.MessageContracts.Features.Projects.Releases;

public class DeploymentTemplateResource
{
    public List<DeploymentPromotionTarget> PromoteTo { get; init; } = new();
    public List<ReleaseTenantPromotionResource> TenantPromotions { get; init; } = new();
}
