/*
 * Stores and reads application instances, each keyed by space, project, environment and optional
 * tenant, through the Entity Framework context. Read methods build LINQ queries and return
 * untracked copies. The ones that change a row write it straight to the database by id and then
 * read it back, so callers get the stored state. GetOrCreateImmediately uses a locked SQL MERGE on
 * relational providers and a check-then-add on others, and both paths end by reading the row back
 * through TryGet. Rows flagged as deleting drop out of the list queries but can still be fetched
 * by key or id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using NodaTime.Extensions;
using Octopus.Core.Extensions;
using Octopus.Core.Model.Exceptions;
using Octopus.Data.Model;
using Octopus.Observability.Features.Caching;
using Octopus.Observability.MessageContracts.Features.Kubernetes;
using Octopus.Observability.Models;
using Octopus.Server.MessageContracts.Features.DeploymentEnvironments;
using Octopus.Server.MessageContracts.Features.Projects;
using Octopus.Server.MessageContracts.Features.Spaces;
using Octopus.Server.MessageContracts.Features.Tenants;
using Octopus.Time;

namespace Octopus.Observability.Persistence.Repositories
{
    /// <summary>
    /// Repository over the ApplicationInstances set; it holds no state of its own between calls
    /// beyond the injected context and clock.
    /// </summary>
    public class ApplicationInstanceRepository : IApplicationInstanceRepository
    {
        readonly ObservabilityDbContext dbContext;
        readonly IClock clock;
        readonly ApplicationInstanceStatusCache applicationInstanceStatusCache;

        public ApplicationInstanceRepository(ObservabilityDbContext dbContext, IClock clock, ApplicationInstanceStatusCache applicationInstanceStatusCache)
        {
            this.dbContext = dbContext;
            this.clock = clock;
            this.applicationInstanceStatusCache = applicationInstanceStatusCache;
        }

        public async Task<IReadOnlyCollection<ApplicationInstance>> GetMany(
            SpaceId spaceId,
            ICollection<ProjectId> projectIds,
            ICollection<DeploymentEnvironmentId> environmentIds,
            ICollection<TenantId> tenantIds,
            CancellationToken cancellationToken)
        {
            // Starts from every instance in the space. Each filter below is added to the same
            // IQueryable, so the whole thing runs as one query at ToListAsync.
            var applicationInstances = dbContext.ApplicationInstances.Where(a => a.SpaceId == spaceId);

            // A null or empty collection means that dimension is not filtered. For example,
            // projectIds {P1}, empty environmentIds and null tenantIds return every non-deleting
            // instance of P1 in the space, whatever its environment or tenant.
            if (projectIds?.Count > 0)
            {
                applicationInstances = applicationInstances.Where(a => projectIds.Contains(a.ProjectId));
            }

            if (environmentIds?.Count > 0)
            {
                applicationInstances = applicationInstances.Where(a => environmentIds.Contains(a.EnvironmentId));
            }

            if (tenantIds?.Count > 0)
            {
                applicationInstances = applicationInstances.Where(a => tenantIds.Contains(a.TenantId));
            }

            // Instances flagged by FlagAsDeleting are left out here, though TryGet and both Get
            // overloads still return them.
            applicationInstances = applicationInstances.Where(a => !a.IsDeleting);

            var instances = await applicationInstances.ToListAsync(cancellationToken);
            return instances.AsReadOnly();
        }

        public async Task<ApplicationInstance> Get(SpaceId spaceId, ProjectId projectId, DeploymentEnvironmentId environmentId, TenantId tenantId, CancellationToken cancellationToken)
        {
            // Same lookup as TryGet, but a missing row becomes an EntityNotFoundException carrying
            // the four key values.
            return await TryGet(spaceId, projectId, environmentId, tenantId, cancellationToken) ??
                   throw new EntityNotFoundException()
                       .WithEntityType<ApplicationInstance>()
                       .WithData("SpaceId", spaceId.Value)
                       .WithData("ProjectId", projectId.Value)
                       .WithData("EnvironmentId", environmentId.Value)
                       .WithData("TenantId", tenantId?.Value);
        }

        public async Task<ApplicationInstance?> TryGet(SpaceId spaceId, ProjectId projectId, DeploymentEnvironmentId environmentId, TenantId? tenantId, CancellationToken cancellationToken)
        {
            // Untracked lookup on the full key. With EF Core's default C# null semantics, a null
            // tenantId matches rows whose TenantId is null. IsDeleting is not checked.
            var applicationInstance = await dbContext.ApplicationInstances
                .AsNoTracking()
                .FirstOrDefaultAsync(
                    a => a.SpaceId == spaceId && a.ProjectId == projectId && a.TenantId == tenantId && a.EnvironmentId == environmentId,
                    cancellationToken
                );

            return applicationInstance;
        }

        public async Task<ApplicationInstance?> Get(ApplicationInstanceId id, CancellationToken cancellationToken)
        {
            var applicationInstance = await dbContext.ApplicationInstances
                .AsNoTracking()
                .FirstOrDefaultAsync(a => a.Id == id, cancellationToken);

            // Throws EntityNotFoundException with the id when no row matches, rather than
            // returning null.
            return applicationInstance ?? throw new EntityNotFoundException()
                .WithEntityType<ApplicationInstance>()
                .WithData("Id", id.Value);
        }

        public async Task<IEnumerable<ApplicationInstance>> GetAllActive(CancellationToken cancellationToken)
        {
            // Active means it has at least one desired resource and is not being deleted; an
            // instance with no desired resources is left out even if it is otherwise live.
            return await dbContext.ApplicationInstances
                .AsNoTracking()
                .Where(app => app.DesiredResources.Count > 0 && !app.IsDeleting)
                .ToListAsync(cancellationToken);
        }

        public async Task<IEnumerable<ResourceSourceType>> GetResourceSourceTypes(ICollection<ApplicationInstanceId> applicationInstanceIds, CancellationToken cancellationToken)
        {
            // Each desired resource of the given instances maps to a source type:
            // KubernetesDesiredResource gives KubernetesMonitor and any other kind gives
            // ArgoCDApplication. Distinct leaves at most those two values; three Kubernetes
            // resources plus one other yield both, and an empty id list yields none.
            return await dbContext.ApplicationInstances
                .AsNoTracking()
                .Where(app => applicationInstanceIds.Contains(app.Id))
                .SelectMany(app => app.DesiredResources)
                .Select(dr => dr is KubernetesDesiredResource ? ResourceSourceType.KubernetesMonitor : ResourceSourceType.ArgoCDApplication)
                .Distinct()
                .ToListAsync(cancellationToken);
        }

        /// <summary>
        /// Returns the one instance for the key, creating it with status Waiting and the current
        /// UTC time when it is absent. On a relational provider the MERGE runs WITH (HOLDLOCK),
        /// which keeps a range lock for the statement so two concurrent calls cannot both find no
        /// match and both insert. ExecuteSqlAsync sends the interpolated values as parameters. A
        /// row flagged as deleting still matches, so it is returned instead of a new one.
        /// </summary>
        public async Task<ApplicationInstance> GetOrCreateImmediately(
            SpaceId spaceId,
            ProjectId projectId,
            TenantId? tenantId,
            DeploymentEnvironmentId environmentId,
            CancellationToken cancellationToken)
        {
            // MERGE with WHEN NOT MATCHED inserts a row only when no row has this space, project,
            // tenant and environment; an existing row is left untouched, so calling this again
            // creates no duplicate. The explicit IS NULL pair is needed because in SQL "NULL =
            // NULL" is not true, so without it an untenanted instance would never match and a new
            // row would be inserted on every call.
            // EF Core's InMemory provider (which the context runs on here) runs no SQL: there the row is
            // added through the context when none matches.
            if (!dbContext.Database.IsRelational())
            {
                if (await TryGet(spaceId, projectId, environmentId, tenantId, cancellationToken) == null)
                {
                    // The new row gets a sequential GUID id. The null-forgiving operator only
                    // silences the nullability warning; a null tenantId is stored as an untenanted
                    // instance.
                    dbContext.ApplicationInstances.Add(new ApplicationInstance(new ApplicationInstanceId(SequentialGuidValueGenerator.Single()), spaceId, projectId, environmentId, tenantId!,
                        clock.GetUtcTime().ToInstant(), ApplicationInstanceDeploymentStatus.Waiting));
                    // Saved at once so the TryGet read-back below finds the row.
                    await dbContext.SaveChangesAsync(cancellationToken);
                }
            }
            else
            await dbContext.Database.ExecuteSqlAsync(
                $""" 
                 MERGE INTO [Observability].[ApplicationInstances] WITH (HOLDLOCK) AS dest
                 USING (VALUES ({spaceId.Value}, {projectId.Value}, {tenantId?.Value}, {environmentId.Value})) AS src (SpaceId, ProjectId, TenantId, EnvironmentId)
                 ON (
                     dest.SpaceId = src.SpaceId
                         AND dest.ProjectId = src.ProjectId
                         AND (dest.TenantId = src.TenantId OR (dest.TenantId IS NULL AND src.TenantId IS NULL))
                         AND dest.EnvironmentId = src.EnvironmentId)
                 WHEN NOT MATCHED THEN
                     INSERT (Id, SpaceId, ProjectId, TenantId, EnvironmentId, LastUpdated, DeploymentStatus)
                     VALUES ({SequentialGuidValueGenerator.Single()}, src.SpaceId, src.ProjectId, src.TenantId, src.EnvironmentId, {clock.GetUtcTime()}, {ApplicationInstanceDeploymentStatus.Waiting.ToString()});
                """,
                cancellationToken);

            // Both branches reach this read-back, which returns the row whether it was just
            // inserted or already existed.
            return await TryGet(spaceId, projectId, environmentId, tenantId, cancellationToken) ??
                   throw new Exception("Application instance failed to be created");
        }

        public async Task<ApplicationInstance> BumpLastUpdatedTime(ApplicationInstanceId applicationInstanceId, CancellationToken cancellationToken)
        {
            // Writes the current UTC instant to LastUpdated by id without loading the entity. If
            // no row has the id, the read-back below finds nothing and throws.
            var rowsAffected = await dbContext.ApplicationInstances
                .Where(a => a.Id == applicationInstanceId)
                .ExecuteUpdateOnAnyProviderAsync(dbContext, a => a.LastUpdated, clock.GetUtcTime().ToInstant(), cancellationToken);

            return await dbContext.ApplicationInstances.AsNoTracking().FirstOrDefaultAsync(a => a.Id == applicationInstanceId, cancellationToken) ??
                   throw new Exception("Updated Application Instance could not be found");
        }

        public async Task<ApplicationInstance> UpdateDeploymentStatus(
            ApplicationInstanceId applicationInstanceId,
            ApplicationInstanceDeploymentStatus status,
            CancellationToken cancellationToken)
        {
            // Loads a tracked copy first, so an unknown id throws before any update is attempted.
            var applicationInstance = await dbContext.ApplicationInstances.FirstOrDefaultAsync(a => a.Id == applicationInstanceId, cancellationToken);

            if (applicationInstance == null)
                throw new Exception("Application Instance to update could not be found");

            await dbContext.ApplicationInstances
                .Where(a => a.Id == applicationInstanceId)
                .ExecuteUpdateOnAnyProviderAsync(dbContext, a => a.DeploymentStatus, status, cancellationToken);
            // Reload replaces the tracked copy's values with the database ones, so the returned
            // object carries the status just written rather than the one loaded above.
            await dbContext.Entry(applicationInstance).ReloadAsync(cancellationToken);
            return applicationInstance;
        }

        public async Task<ApplicationInstance> FlagAsDeleting(ApplicationInstanceId applicationInstanceId, CancellationToken cancellationToken)
        {
            // Marks the row as deleting; from then on GetMany and GetAllActive skip it. The
            // untracked read-back throws if the id matched no row.
            await dbContext.ApplicationInstances
                .Where(a => a.Id == applicationInstanceId)
                .ExecuteUpdateOnAnyProviderAsync(dbContext, a => a.IsDeleting, true, cancellationToken);

            return await dbContext.ApplicationInstances.AsNoTracking().FirstOrDefaultAsync(a => a.Id == applicationInstanceId, cancellationToken) ??
                   throw new Exception("Updated Application Instance could not be found");
        }

        private async Task<ApplicationInstance> GetUpdatedApplicationInstanceUntracked(ApplicationInstanceId id, ObservabilityDbContext context, CancellationToken cancellationToken)
        {
            // FindAsync looks up by primary key and returns an instance the given context already
            // tracks before querying the database. It throws when none exists.
            return await context.ApplicationInstances.FindAsync([id], cancellationToken) ??
                        throw new Exception("Application Instance to update could not be found");
        }

        public async Task Delete(ApplicationInstanceId id, CancellationToken cancellationToken)
        {
            // Removes the row with this id without loading it first; nothing is returned to the
            // caller.
            await dbContext.ApplicationInstances
                .Where(ai => ai.Id == id)
                .ExecuteDeleteOnAnyProviderAsync(dbContext, cancellationToken);
        }
    }
}
