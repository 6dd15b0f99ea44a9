/*
 * Reads, creates and moves ServiceNow change requests through the sn_chg_rest/change REST path,
 * using an authorised IHttpClient. Lookups by number or title build a sysparm_query string, drop
 * __meta entries from the reply, and map each payload to a Change that carries the instance's base
 * address. A non-emergency request that names a template is created through the standard endpoint
 * using the template's sys_id. Other requests go to the endpoint for their type. Standard changes
 * are approved by patching the state to Scheduled and then to Implement. They are completed by
 * checking nextstates before each move to Review and, optionally, to Closed.
 * ServiceNowChangeServiceFactory builds one service per connection, and the service and its
 * template lookup share a single client.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Octopus.Core.Extensions;
using Octopus.Core.Model.ServerTaskApproval;
using Octopus.Diagnostics;
using Octopus.Server.Extensibility.ITSM.Core;
using Octopus.Server.Extensibility.ITSM.Core.Client;
using Octopus.Server.Extensibility.ServiceNowIntegration.Client.Model;
using Octopus.Server.Extensibility.ServiceNowIntegration.Mapper;
using Octopus.Server.Extensibility.ServiceNowIntegration.Metadata;
using Octopus.Server.Extensibility.ServiceNowIntegration.Model;
using Octopus.Time;

namespace Octopus.Server.Extensibility.ServiceNowIntegration.Client
{
    public class ServiceNowChangeService : IItsmChangeService<ServiceNowCreateChangeRequest>
    {
        /// <summary>
        /// Relative path. ServiceNowClientFactory sets the client's base address to BaseUrl plus
        /// /api/, so with that client, requests land under /api/sn_chg_rest/change.
        /// </summary>
        public const string ChangeRestPath = "sn_chg_rest/change";
        readonly IHttpClient client;
        readonly IStandardChangeTemplateService standardChangeTemplateService;
        readonly ISystemLog systemLog;

        public ServiceNowChangeService(IHttpClient client,
            IStandardChangeTemplateService standardChangeTemplateService,
            ISystemLog systemLog)
        {
            this.client = client;
            this.standardChangeTemplateService = standardChangeTemplateService;
            this.systemLog = systemLog;
        }

        public Uri BaseAddress => client.BaseAddress;

        /// <summary>
        /// Any failure, whether an HTTP error or a mapping error, is logged and turned into null,
        /// so callers cannot tell a missing change from a failed request.
        /// </summary>
        public async Task<Change?> Get(string changeIdentifier, CancellationToken ctx)
        {
            try
            {
                var result = await client.Get<ServiceNowSingleResult<ServiceNowChangeResponsePayload>>($"{ChangeRestPath}/{changeIdentifier}", ctx);
                return MapChangeResult(result.Result);
            }
            catch (Exception ex)
            {
                systemLog.Error(ex, $"Failed to retrieve Change with sysId '{changeIdentifier}' from ServiceNow");
                return null;
            }
        }

        /// <summary>
        /// Runs the IN query from GetMany with just this number; if no record matches,
        /// FirstOrDefault gives null.
        /// </summary>
        public async Task<Change?> GetByChangeNumber(string changeNumber, CancellationToken ctx)
        {
            return (await GetMany(changeNumber.Yield(), ctx)).FirstOrDefault();
        }

        /// <summary>
        /// Fetches every number in one request. For example, numbers CHG1 and CHG2 render through
        /// SysParmQueryComponentRenderer as numberINCHG1,CHG2.
        /// </summary>
        public async Task<IEnumerable<Change>> GetMany(IEnumerable<string> changeNumbers, CancellationToken ctx)
        {
            var queryBuilder = new QueryStringBuilder(string.Empty, new SysParmQueryComponentRenderer())
                .WithAggregateQuery("number", AggregateQueryOperator.In, changeNumbers.Cast<object>().ToArray());
            var result = await ExecuteQuery(ctx, queryBuilder);
            return MapChangeResults(result);
        }

        /// <summary>
        /// Exact match, rendered as short_description=&lt;title&gt;. Several changes can share a
        /// title, so all of them are returned.
        /// </summary>
        public async Task<IEnumerable<Change>> FindByTitle(string title, CancellationToken ctx)
        {
            var queryBuilder = new QueryStringBuilder(string.Empty, new SysParmQueryComponentRenderer())
                .WithQuery("short_description", QueryOperator.Equals, title);
            var result = await ExecuteQuery(ctx, queryBuilder);
            return MapChangeResults(result);
        }

        public async Task AddWorkNote(string changeIdentifier, string note, CancellationToken ctx)
        {
            var requestPayload = new ChangeWorkNoteRequestPayload(note);

            // The PATCH body carries only work_notes, and the updated change in the response is
            // discarded.
            await client.Patch<ChangeWorkNoteRequestPayload, ServiceNowSingleResult<ServiceNowChangeResponsePayload>>($"{ChangeRestPath}/{changeIdentifier}", requestPayload, ctx);
        }

        public async Task<Change> CreateApprovedStandardChange(ServiceNowCreateChangeRequest createChange, CancellationToken ctx)
        {
            var change = await Create(createChange, ctx);
            // A null from Create stops the flow here. Past this point, ApproveStandardChange
            // throws if the change does not reach the Approved state.
            if (change == null)
            {
                throw new Exception("unable to create change");
            }

            var approvedChange = await ApproveStandardChange(change, ctx);
            return approvedChange;
        }


        /// <summary>
        /// Each move is checked against nextstates first, so a state that is not available is
        /// skipped rather than sent. The result is true only when the last PATCH returned a state
        /// whose display value matches the last target, ignoring case. For example, if Review is
        /// allowed but Closed is not, the result is true if the returned state shows Review. If
        /// neither move is allowed, nothing is sent and the result is false.
        /// </summary>
        public async Task<bool> TryCompleteApprovedStandardChange(string changeIdentifier, CancellationToken ctx,
            bool transitionToClosed)
        {
            ServiceNowChangeResponsePayload? updatedChange = null;

            var newState = StateTransitionTarget.Review.ToString();
            if (await CanTransitionToState(changeIdentifier, newState, ctx))
            {
                updatedChange = await UpdateChangeState(changeIdentifier, newState, ctx);
            }

            // This check runs after the Review update, so nextstates reflects the change as it
            // stands after that move.
            if (transitionToClosed && await CanTransitionToState(changeIdentifier, StateTransitionTarget.Closed.ToString(), ctx))
            {
                newState = StateTransitionTarget.Closed.ToString();
                // Closing also sets close_code and close_notes in the same PATCH. The anonymous
                // object goes through the object overload of UpdateChangeState.
                updatedChange = await UpdateChangeState(changeIdentifier, new {state = newState, close_code = "successful", close_notes = "Deployment completed successfully"}, ctx);
            }

            return updatedChange != null && newState.Equals(updatedChange.State?.DisplayValue, StringComparison.InvariantCultureIgnoreCase);
        }

        public async Task<Change?> Create(ServiceNowCreateChangeRequest createChange, CancellationToken ctx)
        {
            var serviceNowCreateChangeRequestPayload = createChange.ToServiceNowCreateChangeRequestPayload();
            // Emergency requests always take the type endpoint, even when a template name is set;
            // a blank or whitespace template name also sends the request there.
            if (!createChange.IsEmergencyChangeRequest && !string.IsNullOrWhiteSpace(createChange.TemplateName))
            {
                return await CreateStandard(serviceNowCreateChangeRequestPayload, ctx);
            }

            // A null or empty Type falls back to Normal. The type is lowercased into the path, so
            // Emergency posts to sn_chg_rest/change/emergency.
            return await CreateNormalOrEmergency(serviceNowCreateChangeRequestPayload, !string.IsNullOrEmpty(createChange.Type) ? createChange.Type : "Normal", ctx);
        }

        async Task<Change?> CreateNormalOrEmergency(ServiceNowCreateChangeRequestPayload serviceNowCreateChangeRequestPayload, string changeRequestType,
            CancellationToken ctx)
        {
            var restPath = $"{ChangeRestPath}/{changeRequestType.ToLower()}";
            var newChange = await client.Post<ServiceNowCreateChangeRequestPayload, ServiceNowSingleResult<ServiceNowChangeResponsePayload>>(restPath,
                serviceNowCreateChangeRequestPayload, ctx);

            LogVerboseMessage($"successfully created {changeRequestType} Change Request '{newChange.Result.ShortDescription?.Value}'");

            return MapChangeResult(newChange.Result);
        }

        async Task<Change?> CreateStandard(ServiceNowCreateChangeRequestPayload serviceNowCreateChangeRequestPayload, CancellationToken ctx)
        {
            // Resolves the template name to the sys_id that the standard endpoint expects in its
            // path.
            var template = await standardChangeTemplateService.Get(serviceNowCreateChangeRequestPayload.TemplateName, ctx);

            return await CreateStandardFromSysId(serviceNowCreateChangeRequestPayload, template.SysId.Value, ctx);
        }

        async Task<Change?> CreateStandardFromSysId(ServiceNowCreateChangeRequestPayload serviceNowCreateChangeRequestPayload, string templateSysId,
            CancellationToken ctx)
        {
            // For example, a template with sys_id abc posts to sn_chg_rest/change/standard/abc.
            var restPath = $"{ChangeRestPath}/standard/{templateSysId}";
            var newChange = await client.Post<ServiceNowCreateChangeRequestPayload, ServiceNowSingleResult<ServiceNowChangeResponsePayload>>(restPath,
                serviceNowCreateChangeRequestPayload, ctx);

            LogVerboseMessage($"successfully created Change Request '{newChange.Result.ShortDescription?.Value}'");

            return MapChangeResult(newChange.Result);
        }

        /// <summary>
        /// CallerMemberName fills caller with the calling method's name. This gives log lines such
        /// as ServiceNowChangeService.CreateStandardFromSysId: successfully created Change Request
        /// '...'.
        /// </summary>
        void LogVerboseMessage(string message, [CallerMemberName] string caller = "")
        {
            systemLog.Verbose($"{nameof(ServiceNowChangeService)}.{caller}: {message}");
        }

        async Task<ServiceNowResult<ServiceNowChangeResponsePayload>> ExecuteQuery(CancellationToken ctx, QueryStringBuilder query)
        {
            // The whole built query is sent as one sysparm_query parameter on a GET to the change
            // path.
            var queryParam = new KeyValuePair<string, string>("sysparm_query", query.Build());
            var result = await client.Get<ServiceNowResult<ServiceNowChangeResponsePayload>>(ChangeRestPath, new[] {queryParam}, ctx);
            // __meta entries are removed before mapping, so only real change records reach
            // MapChangeResult.
            return result.RemoveMetaEntries();
        }

        /// <summary>
        /// Sends two PATCHes in order, Scheduled and then Implement, and maps and checks only the
        /// second response. The change counts as approved only if its mapped State equals
        /// ChangeRequestApprovalState.Approved; otherwise the exception names the change number.
        /// </summary>
        async Task<Change> ApproveStandardChange(Change change, CancellationToken ctx)
        {
            await UpdateChangeState(change.Id, "Scheduled", ctx);
            var result = await UpdateChangeState(change.Id, "Implement", ctx);

            var updatedChange = MapChangeResult(result);
            if (ChangeRequestApprovalState.Approved != updatedChange.State)
            {
                throw new Exception($"unable to approve standard change ({change.Number})");
            }

            return updatedChange;
        }

        /// <summary>
        /// Label matching is exact and case-sensitive, and the first matching id wins. For example,
        /// if StateLabels maps id 3 to Review, asking for Review requires a transition to 3 whose
        /// conditions all passed, while asking for review returns false.
        /// </summary>
        async Task<bool> CanTransitionToState(string changeId, string stateLabel, CancellationToken ctx)
        {
            var availableStatesResult = await client.Get<ServiceNowSingleResult<ServiceNowChangeNextAvailableStatesResponsePayload>>($"{ChangeRestPath}/{changeId}/nextstates", ctx);
            var availableStatesResponsePayload = availableStatesResult.Result;

            // are there next state options
            if (availableStatesResponsePayload.StateLabels?.ContainsValue(stateLabel) != true)
            {
                return false;
            }

            // translate display state to id to check if it's available
            var state = availableStatesResponsePayload.StateLabels.FirstOrDefault(x => x.Value == stateLabel).Key;
            // A state counts as reachable only if some transition to its id has conditions, every
            // one of them passed. Missing conditions or transitions mean false.
            return availableStatesResponsePayload.StateTransitions?.Any(st =>
                st.Any(s => s.ToState == state && s.Conditions?.Any(c => c.Passed) == true && s.Conditions.All(c => c.Passed))) == true;
        }

        async Task<ServiceNowChangeResponsePayload> UpdateChangeState(string changeId, string stateLabel, CancellationToken ctx)
        {
            // Sends only the state field, with the label as given, for example {state:
            // "Implement"}.
            var payload = new {state = stateLabel};
            return await UpdateChangeState(changeId, payload, ctx);
        }

        /// <summary>
        /// Shared PATCH for state changes. It returns the updated record taken from the response's
        /// Result.
        /// </summary>
        async Task<ServiceNowChangeResponsePayload> UpdateChangeState(string changeId, object payload, CancellationToken ctx)
        {
            var response = await client.Patch<object, ServiceNowSingleResult<ServiceNowChangeResponsePayload>>($"{ChangeRestPath}/{changeId}", payload, ctx);
            return response.Result;
        }

        IEnumerable<Change> MapChangeResults(ServiceNowResult<ServiceNowChangeResponsePayload> results)
        {
            // Select is lazy, so the mapping runs when the caller enumerates, and runs again on
            // each enumeration.
            return results.Result.Select(MapChangeResult);
        }

        Change MapChangeResult(ServiceNowChangeResponsePayload result)
        {
            // Every mapped change receives the client's absolute base address alongside the
            // payload before it is converted to a Change.
            return new ChangeWithLink(result, client.BaseAddress.AbsoluteUri).ToChange();
        }
    }

    /// <summary>
    /// Each Create call asks the client factory for a new client, so each service holds its own
    /// authorised client.
    /// </summary>
    class ServiceNowChangeServiceFactory : IServiceNowFactory<IItsmChangeService<ServiceNowCreateChangeRequest>>,
        IChangeServiceFactory<ServiceNowCreateChangeRequest, Precondition.ServiceNowContext>
    {
        readonly IServiceNowClientFactory clientFactory;
        readonly ISystemLog systemLog;

        public ServiceNowChangeServiceFactory(ISystemLog systemLog, IServiceNowClientFactory clientFactory)
        {
            this.systemLog = systemLog;
            this.clientFactory = clientFactory;
        }

        public async Task<IItsmChangeService<ServiceNowCreateChangeRequest>> Create(
            Domain.ServiceNowIntegrationConnection connection, CancellationToken ctx)
        {
            var client = await clientFactory.Create(connection, ctx);

            // The template service uses the same client, so template lookups hit the same instance
            // with the same token.
            return new ServiceNowChangeService(client, new StandardChangeTemplateService(client), systemLog);
        }

        public async Task<IItsmChangeService<ServiceNowCreateChangeRequest>> Create(Precondition.ServiceNowContext context,
            CancellationToken cancellationToken)
        {
            // The context overload unwraps ConnectionParameters and delegates to the connection
            // overload.
            return await Create(context.ConnectionParameters, cancellationToken);
        }
    }
}
