using System.Threading;
using System.Threading.Tasks;

namespace Octopus.Server.Extensibility.Extensions.Infrastructure.MasterKey
{
    /// <summary>
    /// Rewrites an extension's stored secrets, so that they are encrypted again with the master key
    /// now in force.
    /// </summary>
    public interface IMasterKeyAction
    {
        Task Execute(CancellationToken cancellationToken);
    }
}
