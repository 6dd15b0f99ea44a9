using System.Data;
using System.Threading;
using System.Threading.Tasks;

namespace Octopus.Core.RelationalStorage;

/// <summary>Opens transactions on the server's database.</summary>
public interface IRawRelationalStore
{
    IRawRelationalTransaction BeginTransaction(string name, IsolationLevel isolationLevel = IsolationLevel.ReadCommitted);

    Task<IRelationalTransaction> BeginTransactionAsync(string name, CancellationToken cancellationToken, IsolationLevel isolationLevel = IsolationLevel.ReadCommitted);
}
