using Octopus.Core.Security.Permissions;
using Octopus.Core.Spaces;

namespace Octopus.Core.RelationalStorage;

/// <summary>The query executor of a unit of work, which can be narrowed to one space partition.</summary>
public interface IOctopusQueryExecutor : IReadQueryExecutor
{
    IOctopusQueryExecutor ForSpaceContext(SpacePartitionsDefinition spacePartitions);
    TKey AllocateId<TDocument, TKey>() where TDocument : class, Octopus.Data.Model.IId<TKey>;
    IAccessChecker<TRequest> GetAccessChecker<TRequest>();
}
