using System.Data;
using System.Threading;
using System.Threading.Tasks;

namespace Octopus.Core.RelationalStorage;

/// <summary>Opens transactions on the server's database.</summary>
public interface IRawRelationalStore
{
    Task<IRelationalTransaction> BeginTransactionAsync(string name, CancellationToken cancellationToken, IsolationLevel isolationLevel = IsolationLevel.ReadCommitted);
}
