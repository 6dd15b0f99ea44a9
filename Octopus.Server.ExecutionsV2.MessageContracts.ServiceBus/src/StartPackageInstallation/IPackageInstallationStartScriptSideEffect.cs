using Octopus.Tentacle.Contracts;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.StartPackageInstallation
{
    /// <summary>
    /// PackageInstallationStartScriptSideEffect is a specialised StartScriptSideEffect that contains all the
    /// info needed to install a package and then start running the script this package contains.
    /// </summary>
    public interface IPackageInstallationStartScriptSideEffect : IStartScriptSideEffect, IMachineSideEffect
    {
        string? IsolationMutexName { get; }
        ScriptIsolationLevel ScriptIsolationLevel { get; }
        /// <summary>
        /// Null when no package version is given.
        /// </summary>
        IDeploymentPackageVersion? DeploymentPackageVersion { get; }
        CompressionType CompressionType { get; }
        string PackageFilename { get; }
    }
}
