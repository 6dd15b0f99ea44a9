using Octopus.Core.Model.Artifacts;
using Octopus.Core.Model.Events;
using Octopus.Shared.Util;
using Serilog;

namespace Octopus.Core.Features.MasterKey.Actions;

/// <summary>
/// The base of the actions that encrypt again, with a new master key, the attachments kept for the
/// documents of <typeparamref name="TEntity"/>. Nothing in the server changes the master key or runs
/// a master-key action, so only what the actions hand it is written here.
/// </summary>
public abstract class AbstractEncryptedAttachmentsMasterKeyAction<TEntity>
{
    protected readonly MasterKeyEncryptedAttachmentStore AttachmentStore;
    protected readonly IOctopusFileSystem FileSystem;
    protected readonly IEventStore EventStore;
    protected readonly ILogger Logger;

    protected AbstractEncryptedAttachmentsMasterKeyAction(MasterKeyEncryptedAttachmentStore attachmentStore, IOctopusFileSystem fileSystem, IEventStore eventStore, ILogger logger)
    {
        AttachmentStore = attachmentStore;
        FileSystem = fileSystem;
        EventStore = eventStore;
        Logger = logger;
    }
}
