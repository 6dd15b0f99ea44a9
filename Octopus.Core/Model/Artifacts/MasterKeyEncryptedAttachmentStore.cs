using Octopus.Core.Configuration;
using Octopus.Core.Persistence;

namespace Octopus.Core.Model.Artifacts;

/// <summary>
/// The attachment store encrypted with the master key, under the class name that the master-key
/// actions take: the core's store on disk.
/// </summary>
public class MasterKeyEncryptedAttachmentStore(IOctopusPaths paths) : DiskAttachmentStore(paths);
