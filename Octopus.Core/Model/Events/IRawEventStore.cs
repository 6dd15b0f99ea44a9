using Octopus.Core.RelationalStorage;

namespace Octopus.Core.Model.Events;

/// <summary>Stores audit events within a raw transaction, so they are kept only if it commits.</summary>
public interface IRawEventStore
{
    void Store(IRawWriteQueryExecutor transaction, EventBuilder eventBuilder);
}
