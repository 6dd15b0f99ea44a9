using Octopus.Server.MessageContracts.Features.Spaces;

namespace Octopus.Core.Model.Spaces
{
    /// <summary>A space that was deleted and whose data is still to be cleaned up (a row of the DeletedSpace table).</summary>
    public class DeletedSpace
    {
        public DeletedSpace(string id, SpaceId spaceId, string? owningTaskId)
        {
            Id = id;
            SpaceId = spaceId;
            OwningTaskId = owningTaskId;
        }

        public string Id { get; }
        public SpaceId SpaceId { get; private set; }

        /// <summary>The task that deleted the space.</summary>
        public string? OwningTaskId { get; private set; }
    }
}
