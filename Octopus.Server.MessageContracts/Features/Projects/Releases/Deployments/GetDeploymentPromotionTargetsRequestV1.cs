/*
 * Asks for the promotion targets of a release, given by project name and version, along with the
 * environment names. The IRequest type arguments tie it to
 * GetDeploymentPromotionTargetsResponseV1.
 */
using Octopus.Versioning;
using Octopus.Server.MessageContracts.Features.DeploymentEnvironments;

namespace Octopus.Server.MessageContracts.Features.Projects.Releases.Deployments;

public record GetDeploymentPromotionTargetsRequestV1(DeploymentEnvironmentName[] EnvironmentNames, ProjectName ProjectName, IVersion ReleaseVersion) : IRequest<GetDeploymentPromotionTargetsRequestV1, GetDeploymentPromotionTargetsResponseV1>;
