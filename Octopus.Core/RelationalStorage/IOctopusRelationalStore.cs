using System.Data;

namespace Octopus.Core.RelationalStorage;

/// <summary>Begins transactions on the server's own documents.</summary>
public interface IOctopusRelationalStore
{
    IOctopusRelationalTransaction BeginTransaction(string name, IsolationLevel isolationLevel = IsolationLevel.ReadCommitted);
}
