/*
 * Converts a string to a DeploymentEnvironmentId; null gives null, and the return attribute states
 * this for nullable analysis.
 */
using System.Diagnostics.CodeAnalysis;

namespace Octopus.Server.MessageContracts.Features.DeploymentEnvironments;

public static class DeploymentEnvironmentIdExtensionMethods
{
    [return: NotNullIfNotNull(nameof(value))]
    public static DeploymentEnvironmentId? ToDeploymentEnvironmentId(this string? value) => value == null ? null : new DeploymentEnvironmentId(value);
}
