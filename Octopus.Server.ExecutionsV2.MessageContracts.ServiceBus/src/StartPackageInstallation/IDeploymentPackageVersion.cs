/*
 * Exposes a package's id, version, IdAndVersion and tool id, all as strings.
 */
namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.StartPackageInstallation
{
    public interface IDeploymentPackageVersion
    {
        string Version { get; }
        string IdAndVersion { get; }
        string PackageId { get; }
        string ToolId { get; }
    }
}
