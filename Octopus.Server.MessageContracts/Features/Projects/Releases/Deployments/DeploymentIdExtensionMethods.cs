/*
 * Converts a nullable string to a DeploymentId. Null gives null and any other string is wrapped
 * unchanged; the attribute tells the compiler that non-null input returns non-null.
 */
using System.Diagnostics.CodeAnalysis;

namespace Octopus.Server.MessageContracts.Features.Projects.Releases.Deployments;

public static class DeploymentIdExtensionMethods
{
    [return: NotNullIfNotNull(nameof(value))]
    public static DeploymentId? ToDeploymentId(this string? value) => value == null ? null : new DeploymentId(value);
}
