/*
 * Positional record of optional outcome messages, each null unless a caller sets it.
 */
namespace Octopus.Server.Extensibility.JiraIntegration.API;

public record JiraDeploymentPublishResult(
    string Block = null,
    string Info = null,
    string Warning = null,
    string Error = null,
    string FailureReason = null
);
