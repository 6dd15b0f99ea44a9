/*
 * Turns the names in a runbook run command into a project, environment ids, tenants and a runbook
 * through mediator requests, then queues runs and collects the resulting server tasks.
 * CreateRunbookRuns drives the sequence. Subclasses supply how the runbook is found, how runs are
 * started, and an optional project check. When tenants resolve, each eligible tenant gets one
 * start call with only the environments it is connected to. Otherwise a single untenanted call
 * covers all requested environments.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Octopus.Server.Extensibility.Mediator;
using Octopus.Server.Extensibility.Projects.CreateExecutions.MessageContracts;
using Octopus.Server.MessageContracts.Base;
using Octopus.Server.MessageContracts.Features.DeploymentEnvironments;
using Octopus.Server.MessageContracts.Features.Projects;
using Octopus.Server.MessageContracts.Features.Projects.Runbooks;
using Octopus.Server.MessageContracts.Features.Tenants;
using Octopus.Server.MessageContracts.Features.TagSets;
using Octopus.Shared.Util;
using Serilog;

namespace Octopus.Server.Extensibility.Projects.CreateExecutions
{
    public abstract class CreateRunbookRunCommandV1HandlerBase<TCommand, TResponse> where TCommand : CreateRunbookRunCommandV1Base<TCommand, TResponse> where TResponse : IResponse
    {
        /// <summary>
        /// Subclasses decide how the runbook is located; it is fetched after the project,
        /// environments and tenants.
        /// </summary>
        protected abstract Task<RunbookResource> GetRunbook(TCommand command, CancellationToken cancellationToken);
        /// <summary>
        /// Called once with a null tenant for an untenanted run, or once per eligible tenant with
        /// its filtered environment ids; the returned tasks are concatenated into the final result.
        /// </summary>
        protected abstract Task<List<RunRunbookServerTask>> RunRunbookAndReturnServerTasks(TCommand command, ProjectResource project, RunbookResource runbook, TenantResource? tenant, DeploymentEnvironmentId[] environmentIds, CancellationToken cancellationToken);

        readonly IMediator mediator;
        readonly ILogger log;

        public CreateRunbookRunCommandV1HandlerBase(IMediator mediator, ILogger log)
        {
            this.mediator = mediator;
            this.log = log;
        }

        /// <summary>
        /// The project is loaded and validated before the other lookups, so a subclass that throws
        /// in ValidateProjectState stops the run before any further mediator requests are made.
        /// </summary>
        public async Task<RunRunbookServerTask[]> CreateRunbookRuns(TCommand command, CancellationToken cancellationToken)
        {
            var project= await GetProject(command, cancellationToken);
            ValidateProjectState(project);
            var environmentIds = await GetEnvironmentIds(command, cancellationToken);
            var tenants = await GetTenants(command, cancellationToken);
            var runbook = await GetRunbook(command, cancellationToken);
            
            LogScheduledRunbookRun(command);
            
            // The branch depends only on how many tenants resolved: if tenant names or tags were
            // given but matched nothing, the command falls through to an untenanted run.
            if (tenants.Length > 0)
            {
                return await RunRunbookForTenants(command, project, environmentIds, tenants, runbook, cancellationToken);
            }
            
            return await RunRunbook(command, project, environmentIds, runbook, cancellationToken);
        }

        async Task<RunRunbookServerTask[]> RunRunbook(TCommand command, ProjectResource project, DeploymentEnvironmentId[] environmentIds,
            RunbookResource runbook, CancellationToken cancellationToken)
        {
            var runbookRunServerTasks = await RunRunbookAndReturnServerTasks(command, project, runbook, tenant: null, environmentIds, cancellationToken);
            return runbookRunServerTasks.ToArray();
        }

        /// <summary>
        /// Hook for subclasses to reject a project; the base accepts every project.
        /// </summary>
        protected virtual void ValidateProjectState(ProjectResource project)
        {
            //do nada
        }
        
        async Task<ProjectResource> GetProject(TCommand command, CancellationToken cancellationToken)
        {
            var response = await mediator.Request<GetProjectByNameRequest, GetProjectByNameResponse>(new GetProjectByNameRequest(command.ProjectName), cancellationToken);
            return response.Resource;
        }

        async Task<DeploymentEnvironmentId[]> GetEnvironmentIds(TCommand command, CancellationToken cancellationToken)
        {
            var response = await mediator.Request<GetDeploymentEnvironmentsByNamesRequest, GetDeploymentEnvironmentsByNamesResponse>(
                new GetDeploymentEnvironmentsByNamesRequest(command.EnvironmentNames), cancellationToken);

            // Ids follow the order of the response's resources, converted to the typed environment
            // id used when starting runs.
            return response.Resources.Select(e => e.Id.ToDeploymentEnvironmentId()).ToArray();
        }

        async Task<TenantResource[]> GetTenants(TCommand command, CancellationToken cancellationToken)
        {
            var tenants = Array.Empty<TenantResource>();
            // With no tenant names and no tags the result stays the empty array, which
            // CreateRunbookRuns treats as an untenanted run.
            if (command.Tenants.Any())
            {
                var tenantResponse = await mediator.Request<GetTenantsByNamesRequest, GetTenantsByNamesResponse>(new GetTenantsByNamesRequest(command.Tenants), cancellationToken);
                tenants = tenantResponse.Resources;
            }
                
            if (command.TenantTags.Any())
            {
                // Each tag value is converted to a canonical id or name before the lookup.
                var tenantsFromTagResponse =  await mediator.Request<GetTenantsByTagsRequestV1, GetTenantsByTagsResponseV1>(
                    new GetTenantsByTagsRequestV1(command.TenantTags.Select(t => t.Value.ToTagCanonicalIdOrName()).ToArray()), cancellationToken);
                var tenantsByTag = tenantsFromTagResponse.Resources;
                
                // Tenants found by tag are added only when their Id is not already present, so a
                // tenant both named and tagged appears once: named A, B plus tagged B, C gives A,
                // B, C.
                tenants = tenants.Union(tenantsByTag.Where(t1 => tenants.All(t => t.Id != t1.Id))).ToArray();
            }

            return tenants;
        }

        async Task<RunRunbookServerTask[]> RunRunbookForTenants(TCommand command, ProjectResource project, DeploymentEnvironmentId[] environmentIds,
            TenantResource[] tenants, RunbookResource runbook, CancellationToken cancellationToken)
        {
            var runRunbookServerTasks = new List<RunRunbookServerTask>();
            
            // Disabled tenants and tenants not connected to this project, whether named or found by
            // tag, are skipped without error; if none remain, the result is an empty array and no
            // untenanted run is queued either.
            foreach (var tenant in tenants.Where(t => !t.IsDisabled && t.ProjectEnvironments.ContainsKey(project.Id.ToProjectId())))
            {
                //The API caller may only specify the environment to deploy to, but the tenant may not be connected to this environment
                //This is a problem for the deployment itself, but not this runbook run request
                var matchingEnvironmentIds = environmentIds
                    .Where(e => tenant.ProjectEnvironments[project.Id.ToProjectId()].Contains(e)).ToArray();
                
                // Example: with E1 and E2 requested, a tenant connected to E2 and E3 runs for E2
                // only, and a tenant connected only to E3 gets no run.
                if (matchingEnvironmentIds.Any())
                {
                    var runbookRunServerTasksResults = await RunRunbookAndReturnServerTasks(command, project, runbook, tenant, matchingEnvironmentIds, cancellationToken);
                    runRunbookServerTasks.AddRange(runbookRunServerTasksResults);
                }
            }

            return runRunbookServerTasks.ToArray();
        }
        
        
        /// <summary>
        /// Only writes a log entry; a null command or one without RunAt logs nothing.
        /// </summary>
        void LogScheduledRunbookRun(CreateRunbookRunCommandV1Base<TCommand, TResponse> command)
        {
            if (command==null)
                return;

            if (command.RunAt.HasValue)
            {
                var now = DateTimeOffset.UtcNow;
                // The delay is measured from the current UTC time to RunAt, so the logged value
                // depends on when this handler runs.
                log.Information("Runbook will be scheduled to start in: {Duration:l}", (command.RunAt.Value - now).FriendlyDuration());
            }
        }
    }
}
