using Octopus.Server.MessageContracts.Diagnostics;
using Octopus.Server.MessageContracts.Features.Spaces;

namespace Octopus.Core.Model.ServerTasks
{
    /// <summary>The server task to create for a piece of work.</summary>
    public record TaskDetails(SpaceId? SpaceId, string Name, string Description, CorrelationId CorrelationId);
}
