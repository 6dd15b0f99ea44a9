/*
 * Wraps a string as a DeploymentProcessId; null gives null, and a non-null string is wrapped
 * unchanged, with no checks.
 */
using System.Diagnostics.CodeAnalysis;

namespace Octopus.Server.MessageContracts.Features.Projects.DeploymentProcesses;

public static class DeploymentProcessIdExtensionMethods
{
    [return: NotNullIfNotNull(nameof(value))]
    public static DeploymentProcessId? ToDeploymentProcessId(this string? value) => value == null ? null : new DeploymentProcessId(value);
}
