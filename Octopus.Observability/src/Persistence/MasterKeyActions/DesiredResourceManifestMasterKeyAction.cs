/*
 * Binds the shared encrypted-attachments master key action to KubernetesDesiredResource, an entity
 * that implements IHaveEncryptedAttachments. It adds no behaviour and forwards its attachment
 * store, file system, event store and logger to the base class.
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
    public class DesiredResourceManifestMasterKeyAction : AbstractEncryptedAttachmentsMasterKeyAction<KubernetesDesiredResource>
    {
        public DesiredResourceManifestMasterKeyAction(MasterKeyEncryptedAttachmentStore masterKeyEncryptedAttachmentStore,
            IOctopusFileSystem fileSystem,
            IEventStore eventStore, ILogger logger) :
            base(masterKeyEncryptedAttachmentStore, fileSystem, eventStore, logger)
        {
        }
    }
}
