/*
 * Exposes the data for a package installation script: isolation level, an optional mutex name, the
 * package version, the compression type and the package file name. Only the mutex name is
 * nullable.
 */
using Octopus.Tentacle.Contracts;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.StartPackageInstallation
{
    public interface IHaveStartPackageInstallationExecuteScriptCommandData
    {
        string? IsolationMutexName { get; }
        ScriptIsolationLevel ScriptIsolationLevel { get; }
        IDeploymentPackageVersion DeploymentPackageVersion { get; }
        CompressionType CompressionType { get; }
        string PackageFilename { get; }
    }
}
