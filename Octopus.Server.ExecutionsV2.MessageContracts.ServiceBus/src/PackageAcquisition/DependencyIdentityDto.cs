/*
 * Base for anything that can be acquired, giving each one an Id string and an IVersion from
 * Octopus.Versioning.
 */
using Octopus.Versioning;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.PackageAcquisition
{
    public abstract class DependencyIdentityDto
    {
        protected DependencyIdentityDto(string id,
            IVersion version)
        {
            Id = id;
            Version = version;
        }

        public string Id { get; }
        public IVersion Version { get; }
    }
}
