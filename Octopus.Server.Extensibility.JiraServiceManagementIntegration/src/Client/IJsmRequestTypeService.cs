/*
 * Declares lookups for all issue types and for the request types of one service desk; request
 * types come back in the paged collection model.
 */
using System.Threading;
using System.Threading.Tasks;
using Octopus.Server.Extensibility.ITSM.Core.Client;
using Octopus.Server.Extensibility.JiraServiceManagementIntegration.Client.Model;

namespace Octopus.Server.Extensibility.JiraServiceManagementIntegration.Client
{
    internal interface IJsmRequestTypeService
    {
        Task<JsmIssueType[]> GetAllIssueTypes(CancellationToken ctx);
        Task<JsmCollectionModel<JsmRequestType>> GetAllRequestTypes(string serviceDeskId, CancellationToken ctx);
    }
}
