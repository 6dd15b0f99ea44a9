/*
 * Binds the shared encrypted-attachments master key action to PresentKubernetesMonitoredResource.
 * It adds no behaviour of its own and forwards its attachment store, file system, event store and
 * logger to the base class unchanged.
 */
using Octopus.Core.Features.Kubernetes;
using Octopus.Shared.Util;
using Octopus.Core.Features.MasterKey.Actions;
using Octopus.Core.Model.Artifacts;
using Octopus.Core.Model.Events;
using Octopus.CoreUtilities;
using Octopus.Observability.Models;
using Serilog;

namespace Octopus.Observability.Persistence.MasterKeyActions
{
    public class PresentKubernetesResourceManifestMasterKeyAction : AbstractEncryptedAttachmentsMasterKeyAction<PresentKubernetesMonitoredResource>
    {
        public PresentKubernetesResourceManifestMasterKeyAction(MasterKeyEncryptedAttachmentStore masterKeyEncryptedAttachmentStore,
            IOctopusFileSystem fileSystem,
            IEventStore eventStore, ILogger logger) :
            base(masterKeyEncryptedAttachmentStore, fileSystem, eventStore, logger)
        {
        }
    }
}
