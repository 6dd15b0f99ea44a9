/*
 * Base class for startup work that runs once the database is ready; subclasses supply Execute.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Octopus.Server.Extensibility.Extensions.Infrastructure
{
    public abstract class ExecuteWhenDatabaseInitializes : IExecuteWhenDatabaseInitializes
    {
        public abstract Task Execute(CancellationToken cancellationToken);
    }
}
