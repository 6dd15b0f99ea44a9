/*
 * Records a package version that was already acquired, together with its signature bytes. Being a
 * record, it compares by value, but the byte array is compared by reference, so equal bytes held
 * in two separate arrays are unequal.
 */
namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.StartPackageInstallation;

public record PreviouslyAcquiredPackageVersion(string Version, byte[] OctoSignature);
