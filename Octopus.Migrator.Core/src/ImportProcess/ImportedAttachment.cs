/*
 * Holds an attachment's bytes, its key and an optional space id; each constructor argument is
 * stored as given, with the space id null when omitted.
 */
using Octopus.Server.MessageContracts.Features.Spaces;

namespace Octopus.Migrator.Core.ImportProcess
{
    public partial class ImportedAttachment
    {
        public ImportedAttachment(
            byte[] bytes,
            string key,
            SpaceId? spaceId = null)
        {
            Bytes = bytes;
            Key = key;
            SpaceId = spaceId;
        }

        public byte[] Bytes { get; }
        public string Key { get; }
        public SpaceId? SpaceId { get; }
    }
}
