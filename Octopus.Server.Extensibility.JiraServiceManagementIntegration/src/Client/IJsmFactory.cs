/*
 * Defines an asynchronous factory that builds a client of type T from a Connection and honours
 * cancellation.
 */
using System.Threading;
using System.Threading.Tasks;
using Octopus.Server.Extensibility.JiraServiceManagementIntegration.Model;

namespace Octopus.Server.Extensibility.JiraServiceManagementIntegration.Client
{
    public interface IJsmFactory<T>
    {
        Task<T> Create(Connection connection, CancellationToken ctx);
    }
}
