/*
 * Converts a string to a DeploymentEnvironmentIdOrName; null gives null, and the return attribute
 * states this for nullable analysis.
 */
using System.Diagnostics.CodeAnalysis;

namespace Octopus.Server.MessageContracts.Features.DeploymentEnvironments;

public static class DeploymentEnvironmentIdOrNameExtensionMethods
{
    [return: NotNullIfNotNull(nameof(value))]
    public static DeploymentEnvironmentIdOrName? ToDeploymentEnvironmentIdOrName(this string? value) => value == null ? null : new DeploymentEnvironmentIdOrName(value);
}
