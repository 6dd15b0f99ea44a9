/*
 * Declares one asynchronous call that returns every service desk, wrapped in the size-and-values
 * collection model.
 */
using System.Threading;
using System.Threading.Tasks;
using Octopus.Server.Extensibility.JiraServiceManagementIntegration.Client.Model;

namespace Octopus.Server.Extensibility.JiraServiceManagementIntegration.Client
{
    public interface IJsmServiceDeskService
    {
        Task<JsmCollectionModel<JsmServiceDesk>> GetAll(CancellationToken ctx);
    }
}
