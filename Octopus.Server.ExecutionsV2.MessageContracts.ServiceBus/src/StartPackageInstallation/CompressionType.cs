/*
 * Package archive formats: Zip is value 0 and Tar is value 1.
 */
namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.StartPackageInstallation
{
    public enum CompressionType
    {
        Zip,
        Tar,
    }
}
