/*
 * Reply holding the promotion targets as an array of DeploymentPromotionTarget.
 */
namespace Octopus.Server.MessageContracts.Features.Projects.Releases.Deployments;

public record GetDeploymentPromotionTargetsResponseV1(DeploymentPromotionTarget[] PromotionTargets);
