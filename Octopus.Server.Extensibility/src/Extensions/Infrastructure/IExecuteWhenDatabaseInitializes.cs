using System.Threading;
using System.Threading.Tasks;

namespace Octopus.Server.Extensibility.Extensions.Infrastructure
{
    /// <summary>
    /// Runs once the database is ready, at every start of the server.
    /// </summary>
    public interface IExecuteWhenDatabaseInitializes
    {
        Task Execute(CancellationToken cancellationToken);
    }
}
