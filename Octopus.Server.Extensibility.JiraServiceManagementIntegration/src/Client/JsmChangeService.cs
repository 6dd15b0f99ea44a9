/*
 * Talks to the Jira Service Management request endpoint through an injected HTTP client and turns
 * each response payload into an Octopus change with the ToChange mapper. Get logs any exception
 * and yields null. Create, FindByTitle and AddWorkNote let their failures reach the caller.
 * GetByChangeNumber reuses Get, so a change number and a request identifier resolve by the same
 * path. The standard-change and bulk members throw NotSupportedException when awaited.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Octopus.Core.Model;
using ServerTaskApproval = Octopus.Core.Model.ServerTaskApproval;
using Octopus.Diagnostics;
using Octopus.Server.Extensibility.ITSM.Core.Client;
using Octopus.Server.Extensibility.JiraServiceManagementIntegration.Client.Model;
using Octopus.Server.Extensibility.JiraServiceManagementIntegration.Mapper;
using Octopus.Server.Extensibility.JiraServiceManagementIntegration.Model;

namespace Octopus.Server.Extensibility.JiraServiceManagementIntegration.Client
{
    internal class JsmChangeService : IItsmChangeService<JsmCreateChangeRequest>
    {
        /// <summary>
        /// Shared by Get, Create and FindByTitle; Get appends the identifier as a further path
        /// segment, so 'ABC-1' becomes '/rest/servicedeskapi/request/ABC-1'.
        /// </summary>
        const string RequestPath = "/rest/servicedeskapi/request";
        readonly IHttpClient client;
        readonly ISystemLog systemLog;

        public JsmChangeService(IHttpClient client, ISystemLog systemLog)
        {
            this.client = client;
            this.systemLog = systemLog;
        } 
        
        public Uri BaseAddress => client.BaseAddress;

        public async Task<ServerTaskApproval.Change?> Get(string changeIdentifier, CancellationToken ctx)
        {
            try
            {
                // The try also covers ToChange, so a mapping error is logged and turned into null
                // in the same way as an HTTP failure.
                var change = await client.Get<JsmChangeResponsePayload>($"{RequestPath}/{changeIdentifier}", ctx);
                
                return change.ToChange();
            }
            catch (Exception e)
            {
                systemLog.Error(e, $"Failed to retrieve Change with Id '{changeIdentifier}' from Jira Service Management");
                return null;
            }
        }

        public async Task<ServerTaskApproval.Change?> GetByChangeNumber(string changeNumber, CancellationToken ctx)
        {
            // The change number is used directly as the request identifier, so this method keeps
            // Get's logging and its null result on failure.
            return await Get(changeNumber, ctx);
        }

        public async Task<ServerTaskApproval.Change> Create(JsmCreateChangeRequest createChange, CancellationToken ctx)
        {
            // The domain request is mapped to the wire payload before posting; unlike Get, errors
            // from the post or from the mapping are not caught here.
            var change = await client.Post<JsmCreateChangeRequestPayload, JsmChangeResponsePayload>(RequestPath, createChange.ToJsmCreateChangeRequestPayload(), ctx);
            return change.ToChange();
        }

        public async Task<IEnumerable<ServerTaskApproval.Change>> FindByTitle(string title, CancellationToken ctx)
        {
            var parameters = new Dictionary<string, string>
            {
                { "searchTerm", title },
                { "requestStatus", "OPEN_REQUESTS" } //Note that Strings are case sensitive and must be uppercase. (https://developer.atlassian.com/cloud/jira/service-desk/rest/api-group-request/#api-rest-servicedeskapi-request-get)
            };
            // Only Values is projected, so Size is ignored; Select is deferred, so ToChange runs
            // only as the caller enumerates the result, and mapping errors surface there.
            var changes = await client.Get<JsmCollectionModel<JsmChangeResponsePayload>>($"{RequestPath}", parameters, ctx);
            return changes.Values.Select(v => v.ToChange());
        }

        public async Task AddWorkNote(string changeIdentifier, string note, CancellationToken ctx)
        {
            var path = $"/rest/servicedeskapi/request/{changeIdentifier}/comment";
            await client.Post<ServiceDeskComment, object>(path, new ServiceDeskComment(note), ctx);
        }

        public async Task<ServerTaskApproval.Change> CreateApprovedStandardChange(JsmCreateChangeRequest createChange, CancellationToken ctx)
        {
            await Task.CompletedTask;
            // Because the method is async, the exception is stored in the returned task and is
            // raised when the task is awaited, not at the call.
            throw new NotSupportedException();
        }

        public async Task<bool> TryCompleteApprovedStandardChange(string changeNumber, CancellationToken ctx, bool transitionToClosed)
        {
            await Task.CompletedTask;
            throw new NotSupportedException();
        }

        public async Task<IEnumerable<ServerTaskApproval.Change>> GetMany(IEnumerable<string> changeNumbers, CancellationToken ctx)
        {
            await Task.CompletedTask;
            throw new NotSupportedException();
        }

        /// <summary>
        /// Builds optional query parameters: 'jql' from the builder and 'fields' as a comma-joined
        /// list, so ['summary','status'] gives 'summary,status'; null or empty inputs add no entry.
        /// </summary>
        Dictionary<string, string> GetCommonParameters(QueryStringBuilder? queryBuilder, string[]? fields = null)
        {
            var parameters = new Dictionary<string, string>();

            if (queryBuilder != null) parameters.Add("jql", queryBuilder.Build());
            if (fields != null && fields.Any()) parameters.Add("fields", string.Join(",", fields));

            return parameters;
        }
    }
}
