/*
 * Stores and queries the applied Kubernetes resource rows of each application instance, keyed by
 * desired resource ID, and keeps their manifest and JSON-patch attachments in step with those
 * rows. An upsert allocates attachment IDs and writes the row in one SQL batch, or through the
 * context when the provider isn't relational. The write reports both the old and new status codes,
 * attachment IDs and type. From that before-and-after pair the upsert decides whether each
 * attachment is written, deleted or left alone. Deletes remove attachments first, while the rows
 * still hold the IDs their keys are built from, and then remove the rows. Any status change or row
 * removal drops the instance's entry from the status cache.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using Octopus.Core.Extensions;
using Octopus.Core.Features.Kubernetes;
using Octopus.Core.Model.Exceptions;
using Octopus.Core.Persistence;
using Octopus.Observability.Features.Caching;
using Octopus.Observability.MessageContracts.Features.Kubernetes;
using Octopus.Observability.Models;
using Octopus.Server.MessageContracts.Features.Kubernetes;
using Octopus.Time;
using Serilog;

namespace Octopus.Observability.Persistence.Repositories
{
    public class AppliedKubernetesMonitoredResourceRepository : IAppliedKubernetesMonitoredResourceRepository
    {
        readonly ObservabilityDbContext dbContext;
        readonly IClock clock;
        /// <summary>
        /// Entries are removed per application instance when an upsert changes a health or sync
        /// code, or when a delete removes at least one row; this class only removes from it.
        /// </summary>
        readonly ApplicationInstanceStatusCache applicationInstanceStatusCache;
        readonly IManifestRepository manifestRepository;
        readonly IJsonPatchRepository jsonPatchRepository;
        /// <summary>
        /// Supplies new manifest and JSON-patch IDs before the row is written; an ID is drawn only
        /// when the update carries that attachment.
        /// </summary>
        readonly IIdAllocator idAllocator;
        readonly ILogger logger;
        /// <summary>
        /// Checked on every List call; when enabled, List narrows its query through
        /// FilterMissingJobs.
        /// </summary>
        readonly FilterCompletedJobsFromLiveStatusFeatureToggle filterCompletedJobsToggle;

        public AppliedKubernetesMonitoredResourceRepository(
            ObservabilityDbContext dbContext,
            IClock clock,
            ApplicationInstanceStatusCache applicationInstanceStatusCache,
            IManifestRepository manifestRepository,
            IJsonPatchRepository jsonPatchRepository,
            IIdAllocator idAllocator,
            ILogger logger,
            FilterCompletedJobsFromLiveStatusFeatureToggle filterCompletedJobsToggle)
        {
            this.dbContext = dbContext;
            this.clock = clock;
            this.applicationInstanceStatusCache = applicationInstanceStatusCache;
            this.manifestRepository = manifestRepository;
            this.jsonPatchRepository = jsonPatchRepository;
            this.idAllocator = idAllocator;
            this.logger = logger;
            this.filterCompletedJobsToggle = filterCompletedJobsToggle;
        }


        /// <summary>
        /// Returns the instance's rows across all resource sources. Unlike the other lookups it
        /// doesn't call AsNoTracking, so the returned entities are tracked by the context.
        /// </summary>
        public async Task<IReadOnlyCollection<AppliedKubernetesMonitoredResource>> List(ApplicationInstanceId applicationInstanceId, CancellationToken cancellationToken)
        {
            IQueryable<AppliedKubernetesMonitoredResource> query = dbContext.AppliedKubernetesMonitoredResources
                                                                            .Where(x => x.ApplicationInstanceId == applicationInstanceId);
            // The toggle is read on each call, and the filter is added to the query before the
            // query runs.
            if (await filterCompletedJobsToggle.IsEnabled(cancellationToken))
                query = query.FilterMissingJobs();

            return await query.ToArrayAsync(cancellationToken);
        }

        /// <summary>
        /// All three IDs must match. The result is null when nothing matches, and because of
        /// AsNoTracking it is detached, so edits to it are not picked up by SaveChanges.
        /// </summary>
        public async Task<AppliedKubernetesMonitoredResource?> TryGet(ApplicationInstanceId applicationInstanceId, ResourceSourceId resourceSourceId, DesiredResourceId desiredResourceId, CancellationToken cancellationToken)
        {
            return await dbContext.AppliedKubernetesMonitoredResources
                                  .AsNoTracking()
                                  .FirstOrDefaultAsync(resource => resource.ApplicationInstanceId == applicationInstanceId &&
                                                                   resource.ResourceSourceId == resourceSourceId &&
                                                                   resource.DesiredResourceId == desiredResourceId,
                                                       cancellationToken);
        }

        /// <summary>
        /// Looks the row up by its Kubernetes resource ID (Id) instead of the desired ID, in the
        /// PresentKubernetesMonitoredResources set, and returns null when nothing matches.
        /// </summary>
        public async Task<PresentKubernetesMonitoredResource?> TryGetPresentResource(ApplicationInstanceId applicationInstanceId, ResourceSourceId resourceSourceId, KubernetesMonitoredResourceId resourceId, CancellationToken cancellationToken)
        {
            return await dbContext.PresentKubernetesMonitoredResources
                                  .AsNoTracking()
                                  .FirstOrDefaultAsync(resource => resource.ApplicationInstanceId == applicationInstanceId &&
                                                                   resource.ResourceSourceId == resourceSourceId &&
                                                                   resource.Id == resourceId,
                                                       cancellationToken);
        }

        /// <summary>
        /// Turns TryGet's null into EntityNotFoundException, with the three lookup IDs attached as
        /// data.
        /// </summary>
        public async Task<AppliedKubernetesMonitoredResource> Get(ApplicationInstanceId applicationInstanceId, ResourceSourceId resourceSourceId, DesiredResourceId desiredResourceId, CancellationToken cancellationToken)
        {
            return await TryGet(applicationInstanceId, resourceSourceId, desiredResourceId, cancellationToken) ??
                   throw new EntityNotFoundException()
                       .WithEntityType<AppliedKubernetesMonitoredResource>()
                       .WithData("ApplicationInstanceId", applicationInstanceId.Value)
                       .WithData("ResourceSourceId", resourceSourceId.Value)
                       .WithData("DesiredResourceId", desiredResourceId.Value);
        }

        /// <summary>
        /// The row is written before either attachment, because the attachment keys depend on the
        /// IDs the row actually ends up holding, and only the upsert's result reveals those.
        /// </summary>
        public async Task UpsertImmediately(
            AppliedResourceUpdate resourceUpdate,
            CancellationToken cancellationToken)
        {
            // Each change pairs an action with the attachment ID the row kept or dropped. The two
            // attachments are handled separately, so a manifest can be written while the patch is
            // deleted.
            var (manifestChange, jsonPatchChange) = await UpdateOrInsert(resourceUpdate, cancellationToken);
            await HandleManifestChange(resourceUpdate, manifestChange, cancellationToken);
            await HandleJsonPatchChange(resourceUpdate, jsonPatchChange, cancellationToken);
        }

        /// <summary>
        /// Writes the row for resourceUpdate.DesiredResourceId, updating it in place if it exists
        /// and inserting it otherwise. It returns what each attachment needs and, from the same
        /// before-and-after result, clears the instance's cached status when a code changed.
        /// </summary>
        async Task<(AttachmentChange ManifestChange, AttachmentChange JsonPatchChange)> UpdateOrInsert(
            AppliedResourceUpdate resourceUpdate,
            CancellationToken cancellationToken)
        {
            // A fresh ID is allocated even when the row already holds one. In that case the SQL
            // keeps the existing ID, and this new ID is not stored in the row.
            var manifestId = resourceUpdate.Manifest is not null
                ? await idAllocator.AllocateIdAsync<KubernetesManifest, ManifestId>(cancellationToken)
                : null;
            var jsonPatchId = resourceUpdate.JsonPatch is not null
                ? await idAllocator.AllocateIdAsync<KubernetesJsonPatch, JsonPatchId>(cancellationToken)
                : null;

            // One clock reading serves as LastUpdated on both the SQL path and the context path.
            var now = clock.GetUtcTime();
            // The batch runs in one transaction and takes an exclusive table lock on the UPDATE,
            // held until COMMIT, so the UPDATE-then-INSERT pair for one desired ID can't
            // interleave with another batch. OUTPUT INTO captures INSERTED (new) and DELETED (old)
            // values, and the final SELECT returns them. The UPDATE matches on DesiredResourceId
            // alone. Manifest example: if the row holds M1 and M2 was allocated, M1 stays; if no
            // manifest came, ManifestId becomes NULL.
            const string query =
                """
                BEGIN TRANSACTION;

                SET NOCOUNT ON;

                DECLARE @UpdateOrInsertResult TABLE (
                    UpdatedHealthStatusCode varchar(255),
                    UpdatedSyncStatusCode varchar(255),
                    UpdatedManifestId UNIQUEIDENTIFIER,
                    UpdatedJsonPatchId UNIQUEIDENTIFIER,
                    UpdatedType varchar(255),
                    PreviousHealthStatusCode varchar(255),
                    PreviousSyncStatusCode varchar(255),
                    PreviousManifestId UNIQUEIDENTIFIER,
                    PreviousJsonPatchId UNIQUEIDENTIFIER,
                    PreviousType varchar(255)
                );

                UPDATE [Observability].AppliedKubernetesMonitoredResources WITH (TABLOCKX)
                SET 
                    Id = @Id,
                    Name = @Name,
                    KubernetesNamespace = @KubernetesNamespace,
                    GroupVersionKind_Group = @GVK_Group,
                    GroupVersionKind_Version = @GVK_Version,
                    GroupVersionKind_Kind = @GVK_Kind,
                    HealthStatus_Code = @HealthCode,
                    HealthStatus_Message = @HealthMessage,
                    SyncStatus_Code = @SyncCode,
                    SyncStatus_Message = @SyncMessage,
                    -- Once set, an attachment ID should never change unless being reset to NULL. Otherwise the new ID will have the correct value (or null if no attachment exists)
                    ManifestId = CASE WHEN ManifestId IS NOT NULL AND @NewManifestId IS NOT NULL THEN ManifestId ELSE @NewManifestId END,
                    JsonPatchId = CASE WHEN JsonPatchId IS NOT NULL AND @NewJsonPatchId IS NOT NULL THEN JsonPatchId ELSE @NewJsonPatchId END,
                    LastUpdated = @LastUpdated,
                    AppliedKubernetesMonitoredResourceType = @ResourceType
                OUTPUT 
                    INSERTED.HealthStatus_Code,
                    INSERTED.SyncStatus_Code,
                    INSERTED.ManifestId,
                    INSERTED.JsonPatchId,
                    INSERTED.AppliedKubernetesMonitoredResourceType,
                    DELETED.HealthStatus_Code,
                    DELETED.SyncStatus_Code,
                    DELETED.ManifestId,
                    DELETED.JsonPatchId,
                    DELETED.AppliedKubernetesMonitoredResourceType
                INTO @UpdateOrInsertResult
                WHERE DesiredResourceId = @DesiredResourceId;

                IF (@@ROWCOUNT = 0)
                BEGIN
                    INSERT INTO [Observability].AppliedKubernetesMonitoredResources (
                        DesiredResourceId,
                        Id,
                        Name,
                        KubernetesNamespace,
                        GroupVersionKind_Group,
                        GroupVersionKind_Version,
                        GroupVersionKind_Kind,
                        HealthStatus_Code,
                        HealthStatus_Message,
                        SyncStatus_Code,
                        SyncStatus_Message,
                        ApplicationInstanceId,
                        ResourceSourceId,
                        ResourceSourceType,
                        ManifestId,
                        JsonPatchId,
                        LastUpdated,
                        AppliedKubernetesMonitoredResourceType
                    )
                    OUTPUT 
                        INSERTED.HealthStatus_Code,
                        INSERTED.SyncStatus_Code,
                        INSERTED.ManifestId,
                        INSERTED.JsonPatchId,
                        INSERTED.AppliedKubernetesMonitoredResourceType,
                        -- NULL for all "Previous*" output values because this is a new row 
                        NULL, NULL, NULL, NULL, NULL
                    INTO @UpdateOrInsertResult
                    VALUES (
                        @DesiredResourceId,
                        @Id,
                        @Name,
                        @KubernetesNamespace,
                        @GVK_Group,
                        @GVK_Version,
                        @GVK_Kind,
                        @HealthCode,
                        @HealthMessage,
                        @SyncCode,
                        @SyncMessage,
                        @AppInstanceId,
                        @ResourceSourceId,
                        @ResourceSourceType,
                        @NewManifestId,
                        @NewJsonPatchId,
                        @LastUpdated,
                        @ResourceType
                    );
                END

                SELECT * FROM @UpdateOrInsertResult;

                COMMIT TRANSACTION;
                """;

            // Nullable values are sent as DBNull.Value because a SqlParameter whose value is a C#
            // null is not sent as SQL NULL. Health and sync codes and the resource type are stored
            // as their enum names, and the comparisons in UpdateOrInsertResult depend on that
            // string form.
            // EF Core's InMemory provider (which the context runs on here) runs no SQL: there the same
            // update or insert is made through the context.
            List<UpdateOrInsertResult> result = !dbContext.Database.IsRelational()
                ? [await UpdateOrInsertThroughContext(resourceUpdate, manifestId, jsonPatchId, now, cancellationToken)]
                : await dbContext.Database
                                                               .SqlQueryRaw<UpdateOrInsertResult>(query,
                                                                                                  new SqlParameter("@DesiredResourceId", resourceUpdate.DesiredResourceId.Value),
                                                                                                  new SqlParameter("@Id", (object?)resourceUpdate.ResourceId?.Value ?? DBNull.Value),
                                                                                                  new SqlParameter("@Name", (object?)resourceUpdate.Name?.Value ?? DBNull.Value),
                                                                                                  new SqlParameter("@KubernetesNamespace", (object?)resourceUpdate.KubernetesNamespace?.Value ?? DBNull.Value),
                                                                                                  new SqlParameter("@GVK_Group", (object?)resourceUpdate.GroupVersionKind?.Group ?? DBNull.Value),
                                                                                                  new SqlParameter("@GVK_Version", (object?)resourceUpdate.GroupVersionKind?.Version ?? DBNull.Value),
                                                                                                  new SqlParameter("@GVK_Kind", (object?)resourceUpdate.GroupVersionKind?.Kind ?? DBNull.Value),
                                                                                                  new SqlParameter("@HealthCode", resourceUpdate.HealthStatus.Code.ToString()),
                                                                                                  new SqlParameter("@HealthMessage", resourceUpdate.HealthStatus.Message ?? string.Empty),
                                                                                                  new SqlParameter("@SyncCode", resourceUpdate.SyncStatus.Code.ToString()),
                                                                                                  new SqlParameter("@SyncMessage", resourceUpdate.SyncStatus.Message),
                                                                                                  new SqlParameter("@NewManifestId", (object?)manifestId?.Value ?? DBNull.Value),
                                                                                                  new SqlParameter("@NewJsonPatchId", (object?)jsonPatchId?.Value ?? DBNull.Value),
                                                                                                  new SqlParameter("@LastUpdated", now),
                                                                                                  new SqlParameter("@ResourceType", resourceUpdate.Type.ToString()),
                                                                                                  new SqlParameter("@AppInstanceId", resourceUpdate.ApplicationInstanceId.Value),
                                                                                                  new SqlParameter("@ResourceSourceId", resourceUpdate.ResourceSourceId.Value),
                                                                                                  new SqlParameter("@ResourceSourceType", resourceUpdate.ResourceSourceType.ToString()))
                                                               .ToListAsync(cancellationToken);

            // Exactly one row is expected, from either the UPDATE branch or the INSERT branch.
            // Zero rows fall back to an empty result below, while more than one row makes
            // SingleOrDefault throw after this warning.
            if (result.Count != 1)
                logger.Warning("Received {ResultCount} results from {Repository} when inserting resource for {DesiredResourceId}, expected 1", result.Count, nameof(AppliedKubernetesMonitoredResourceRepository), resourceUpdate.DesiredResourceId);

            // An empty result has null previous codes, so ChangeInStatus returns true and the
            // cache is cleared. Its types are null too, so both attachment changes come out
            // Unknown with no ID.
            var firstResult = result.SingleOrDefault() ?? new UpdateOrInsertResult();
            // Example: previous health and sync codes equal to the updated ones leave the cache
            // alone. A change in either code, or a freshly inserted row, removes the instance's
            // entry.
            if (firstResult.ChangeInStatus())
                applicationInstanceStatusCache.Remove(resourceUpdate.ApplicationInstanceId);

            return firstResult.GetAttachmentChanges();
        }

        /// <summary>
        /// Does the SQL batch's work for a non-relational provider and builds the same
        /// before-and-after result by hand, so the rest of the upsert can consume it unchanged.
        /// </summary>
        async Task<UpdateOrInsertResult> UpdateOrInsertThroughContext(AppliedResourceUpdate update, ManifestId? newManifestId, JsonPatchId? newJsonPatchId, DateTimeOffset now, CancellationToken cancellationToken)
        {
            // Matched on DesiredResourceId alone, as the SQL UPDATE is.
            var previous = await dbContext.AppliedKubernetesMonitoredResources.FirstOrDefaultAsync(r => r.DesiredResourceId == update.DesiredResourceId, cancellationToken);
            var previousPresent = previous as PresentKubernetesMonitoredResource;
            // The type name is read through the change tracker by property name rather than from
            // the entity class. It is the same string form that CalculateChange compares against.
            var previousType = previous == null ? null : (string)dbContext.Entry(previous).Property("AppliedKubernetesMonitoredResourceType").CurrentValue!;
            // As the SQL does: an attachment id once set is kept, unless it is reset.
            var manifestId = previousPresent?.ManifestId != null && newManifestId != null ? previousPresent.ManifestId : newManifestId;
            // Only a Present row can hold attachment IDs, so after a previous Missing or Unknown
            // row the result is the newly allocated ID, or null.
            var jsonPatchId = previousPresent?.JsonPatchId != null && newJsonPatchId != null ? previousPresent.JsonPatchId : newJsonPatchId;
            // The old row is removed and saved before the new one is added, because the
            // replacement may be a different entity subtype and a tracked entity can't change its
            // type. The removal and the insert go through separate SaveChangesAsync calls.
            if (previous != null)
            {
                dbContext.Remove(previous);
                await dbContext.SaveChangesAsync(cancellationToken);
            }

            // The entities hold a NodaTime Instant, converted from the same clock reading that the
            // SQL path stores.
            var lastUpdated = NodaTime.Instant.FromDateTimeOffset(now);
            // The subtype follows update.Type. Present keeps the resource ID and both attachment
            // IDs, and Missing keeps name, namespace and kind but no attachments. Any other value
            // becomes Unknown, with only status and source data.
            AppliedKubernetesMonitoredResource row = update.Type switch
            {
                ObservabilityDbContext.AppliedKubernetesMonitoredResourceType.Present => new PresentKubernetesMonitoredResource(update.DesiredResourceId, update.ResourceId, update.Name, update.KubernetesNamespace, update.GroupVersionKind,
                    update.HealthStatus, update.SyncStatus, update.ApplicationInstanceId, update.ResourceSourceId, update.ResourceSourceType, lastUpdated, manifestId!, jsonPatchId!),
                ObservabilityDbContext.AppliedKubernetesMonitoredResourceType.Missing => new MissingKubernetesMonitoredResource(update.DesiredResourceId, update.Name, update.KubernetesNamespace, update.GroupVersionKind,
                    update.HealthStatus, update.SyncStatus, update.ApplicationInstanceId, update.ResourceSourceId, update.ResourceSourceType, lastUpdated),
                _ => new UnknownKubernetesMonitoredResource(update.DesiredResourceId, update.HealthStatus, update.SyncStatus, update.ApplicationInstanceId, update.ResourceSourceId, update.ResourceSourceType, lastUpdated)
            };
            dbContext.Add(row);
            await dbContext.SaveChangesAsync(cancellationToken);
            // Attachment IDs are reported only for a Present update. So a Missing or Unknown
            // update whose previous row was Present with IDs becomes a Delete of those previous
            // IDs in CalculateChange.
            return new UpdateOrInsertResult
            {
                UpdatedHealthStatusCode = update.HealthStatus.Code.ToString(),
                UpdatedSyncStatusCode = update.SyncStatus.Code.ToString(),
                UpdatedManifestId = update.Type == ObservabilityDbContext.AppliedKubernetesMonitoredResourceType.Present ? manifestId?.Value : null,
                UpdatedJsonPatchId = update.Type == ObservabilityDbContext.AppliedKubernetesMonitoredResourceType.Present ? jsonPatchId?.Value : null,
                UpdatedType = update.Type.ToString(),
                PreviousHealthStatusCode = previous?.HealthStatus.Code.ToString(),
                PreviousSyncStatusCode = previous?.SyncStatus.Code.ToString(),
                PreviousManifestId = previousPresent?.ManifestId?.Value,
                PreviousJsonPatchId = previousPresent?.JsonPatchId?.Value,
                PreviousType = previousType
            };
        }

        /// <summary>
        /// Acts on the manifest stored under the key built from instance, desired ID and change.Id.
        /// Update with a manifest in hand writes it, and Update without one does nothing. Delete
        /// removes it, and so does Unknown when this update carries no manifest. Example: the row
        /// held M1 and the update has none, so ManifestId goes NULL, CalculateChange gives
        /// Delete(M1), and M1's manifest is removed.
        /// </summary>
        async Task HandleManifestChange(AppliedResourceUpdate resourceUpdate, AttachmentChange change, CancellationToken cancellationToken)
        {
            var manifestKey = PresentKubernetesMonitoredResource.GetManifestAttachmentKey(resourceUpdate.ApplicationInstanceId,
                                                                                    resourceUpdate.DesiredResourceId,
                                                                                    change.Id.ToManifestId());
            // When the row kept an earlier ID, Update carries that ID, so the new manifest is
            // written under the earlier ID's key.
            if (change.Action == AttachmentChangesAction.Update && resourceUpdate.Manifest is not null)
                await manifestRepository.TryWriteManifest(manifestKey, resourceUpdate.Manifest, cancellationToken);
            if (change.Action == AttachmentChangesAction.Delete || (change.Action == AttachmentChangesAction.Unknown && resourceUpdate.Manifest is null))
                await manifestRepository.TryDeleteManifest(manifestKey, cancellationToken);
        }

        /// <summary>
        /// Mirrors HandleManifestChange for the JSON-patch attachment, applying the same write and
        /// delete rules to resourceUpdate.JsonPatch.
        /// </summary>
        async Task HandleJsonPatchChange(AppliedResourceUpdate resourceUpdate, AttachmentChange change, CancellationToken cancellationToken)
        {
            var jsonPatchKey = PresentKubernetesMonitoredResource.GetJsonPatchAttachmentKey(resourceUpdate.ApplicationInstanceId,
                                                                                      resourceUpdate.DesiredResourceId,
                                                                                      change.Id.ToJsonPatchId());
            if (change.Action == AttachmentChangesAction.Update && resourceUpdate.JsonPatch is not null)
                await jsonPatchRepository.TryWriteJsonPatch(jsonPatchKey, resourceUpdate.JsonPatch, cancellationToken);
            if (change.Action == AttachmentChangesAction.Delete || (change.Action == AttachmentChangesAction.Unknown && resourceUpdate.JsonPatch is null))
                await jsonPatchRepository.TryDeleteJsonPatch(jsonPatchKey, cancellationToken);
        }

        /// <summary>
        /// Produced by UpdateOrInsertResult.CalculateChange from the row's before-and-after values.
        /// HandleManifestChange and HandleJsonPatchChange read it to decide whether attachment
        /// storage is written, deleted or left alone.
        /// </summary>
        public enum AttachmentChangesAction
        {
            /// <summary>
            /// A new ID was set on the attachment -- write the attachment to its storage location
            /// </summary>
            Update,

            /// <summary>
            /// No attachment was set on the row, but an attachment was previously written with this ID. Delete it.
            /// </summary>
            Delete,

            /// <summary>
            /// An update was executed that didn't set the attachment ID. This might be because
            /// <list type="bullet">
            ///
            /// <item>
            /// The attachment was not delivered with this update, and was not previously set on this row
            /// </item>
            /// <item>
            /// The previous attachment can't be computed because we don't know the prior status. In this state,
            /// we'll issue a delete based on whether the current update has an attachment specified.
            /// </item>
            /// </list>
            /// </summary>
            Unknown
        }

        /// <summary>
        /// Id is the attachment ID to act on: the stored ID for Update and the old ID for Delete.
        /// It is null when no ID is known.
        /// </summary>
        public record AttachmentChange(AttachmentChangesAction Action, Guid? Id);

        public class UpdateOrInsertResult
        {
            public string? UpdatedHealthStatusCode { get; set; }
            public string? UpdatedSyncStatusCode { get; set; }
            public Guid? UpdatedManifestId { get; set; }
            public Guid? UpdatedJsonPatchId { get; set; }
            public string? UpdatedType { get; set; }
            public string? PreviousHealthStatusCode { get; set; }
            public string? PreviousSyncStatusCode { get; set; }
            public Guid? PreviousManifestId { get; set; }
            public Guid? PreviousJsonPatchId { get; set; }
            public string? PreviousType { get; set; }

            /// <summary>
            /// True for a new row, where the previous codes are null, or when either the health
            /// code or the sync code differs. A changed message with equal codes returns false.
            /// </summary>
            public bool ChangeInStatus()
            {
                if (PreviousHealthStatusCode == null || PreviousSyncStatusCode == null)
                {
                    return true;
                }

                if (PreviousHealthStatusCode != UpdatedHealthStatusCode || PreviousSyncStatusCode != UpdatedSyncStatusCode)
                {
                    return true;
                }

                return false;
            }

            /// <summary>
            /// The manifest and the JSON patch are judged separately, each from its own previous
            /// and updated IDs, but both use the shared UpdatedType and PreviousType.
            /// </summary>
            public (AttachmentChange ManifestChange, AttachmentChange JsonPatchChange) GetAttachmentChanges()
            {
                return (CalculateChange(PreviousManifestId, UpdatedManifestId), CalculateChange(PreviousJsonPatchId, UpdatedJsonPatchId));
            }

            /// <summary>
            /// The rules apply in order. A stored ID gives Update with that ID, and no stored ID
            /// but an old one gives Delete of the old one. A Present row without an ID gives Update
            /// with no ID. A row that stopped being Present gives Delete with no ID, and anything
            /// else is Unknown. Example: previous Present with no ID and updated Missing with no ID
            /// gives Delete(null).
            /// </summary>
            AttachmentChange CalculateChange(Guid? previous, Guid? updated)
            {
                if (updated.HasValue) return new AttachmentChange(AttachmentChangesAction.Update, updated.Value);

                if (!updated.HasValue && previous.HasValue) return new AttachmentChange(AttachmentChangesAction.Delete, previous.Value);

                if (UpdatedType == ObservabilityDbContext.AppliedKubernetesMonitoredResourceType.Present.ToString()) return new AttachmentChange(AttachmentChangesAction.Update, null);

                if (PreviousType == ObservabilityDbContext.AppliedKubernetesMonitoredResourceType.Present.ToString()) // PreviousType was Present - if the UpdatedType is not "Present", we can safely delete
                    if (UpdatedType != ObservabilityDbContext.AppliedKubernetesMonitoredResourceType.Present.ToString()) return new AttachmentChange(AttachmentChangesAction.Delete, null);

                return new AttachmentChange(AttachmentChangesAction.Unknown, null);
            }
        }

        /// <summary>
        /// Removes the given desired resources of one instance and one resource source, and returns
        /// the number of rows deleted. Attachments go first because their keys come from the rows'
        /// attachment IDs. An empty ID list deletes nothing and leaves the cache untouched.
        /// </summary>
        public async Task<int> DeleteImmediately(
            ApplicationInstanceId applicationInstanceId,
            ResourceSourceId resourceSourceId,
            IReadOnlyCollection<DesiredResourceId> desiredResourceIds,
            CancellationToken cancellationToken)
        {
            // Only Present rows are read, since only they carry attachment IDs. Each one yields a
            // manifest key and a patch key, even when its ID column is null.
            var presentResourceIds = await dbContext.AppliedKubernetesMonitoredResources
                .Where(r => r.ApplicationInstanceId == applicationInstanceId
                            && r.ResourceSourceId == resourceSourceId
                            && desiredResourceIds.Contains(r.DesiredResourceId)
                            && r is PresentKubernetesMonitoredResource)
                .Select(r => new
                {
                    ManifestAttachmentKey = PresentKubernetesMonitoredResource.GetManifestAttachmentKey(applicationInstanceId,
                                                                                                        r.DesiredResourceId,
                                                                                                        r is PresentKubernetesMonitoredResource ? (r as PresentKubernetesMonitoredResource)!.ManifestId : null),
                    JsonPatchAttachmentKey = PresentKubernetesMonitoredResource.GetJsonPatchAttachmentKey(applicationInstanceId,
                                                                                                          r.DesiredResourceId,
                                                                                                          r is PresentKubernetesMonitoredResource ? (r as PresentKubernetesMonitoredResource)!.JsonPatchId : null),
                }).ToArrayAsync(cancellationToken);

            // Both attachment deletes are tried for every Present row and awaited one after
            // another, before any row is removed.
            foreach (var row in presentResourceIds)
            {
                await manifestRepository.TryDeleteManifest(row.ManifestAttachmentKey, cancellationToken); // ok if doesn't exist
                await jsonPatchRepository.TryDeleteJsonPatch(row.JsonPatchAttachmentKey, cancellationToken); // ok if doesn't exist
            }

            // Unlike the read above, this matches rows of every type: Present, Missing and
            // Unknown.
            var numRemoved = await dbContext.AppliedKubernetesMonitoredResources
                .Where(r => r.ApplicationInstanceId == applicationInstanceId
                            && r.ResourceSourceId == resourceSourceId
                            && desiredResourceIds.Contains(r.DesiredResourceId))
                .ExecuteDeleteOnAnyProviderAsync(dbContext, cancellationToken);

            if (numRemoved > 0)
                applicationInstanceStatusCache.Remove(applicationInstanceId);

            return numRemoved;
        }

        /// <summary>
        /// Same as the overload above but across every resource source of the instance, so a
        /// matching desired ID is removed whichever source wrote it.
        /// </summary>
        public async Task<int> DeleteImmediately(
            ApplicationInstanceId applicationInstanceId,
            ICollection<DesiredResourceId> desiredResourceIds,
            CancellationToken cancellationToken)
        {
            var presentResourceIds = await dbContext.AppliedKubernetesMonitoredResources
                                                    .Where(r => r.ApplicationInstanceId == applicationInstanceId
                                                                && desiredResourceIds.Contains(r.DesiredResourceId)
                                                                && r is PresentKubernetesMonitoredResource)
                                                    .Select(
                                                         r => new
                                                         {
                                                             ManifestAttachmentKey = PresentKubernetesMonitoredResource.GetManifestAttachmentKey(applicationInstanceId,
                                                                                                                                                 r.DesiredResourceId,
                                                                                                                                                 r is PresentKubernetesMonitoredResource ? (r as PresentKubernetesMonitoredResource)!.ManifestId : null),
                                                             JsonPatchAttachmentKey = PresentKubernetesMonitoredResource.GetJsonPatchAttachmentKey(applicationInstanceId,
                                                                                                                                                   r.DesiredResourceId,
                                                                                                                                                   r is PresentKubernetesMonitoredResource ? (r as PresentKubernetesMonitoredResource)!.JsonPatchId : null)
                                                         })
                                                    .ToArrayAsync(cancellationToken);

            foreach (var row in presentResourceIds)
            {
                await manifestRepository.TryDeleteManifest(row.ManifestAttachmentKey, cancellationToken); // ok if doesn't exist
                await jsonPatchRepository.TryDeleteJsonPatch(row.JsonPatchAttachmentKey, cancellationToken); // ok if doesn't exist
            }

            var numRemoved = await dbContext.AppliedKubernetesMonitoredResources
                .Where(r => r.ApplicationInstanceId == applicationInstanceId
                            && desiredResourceIds.Contains(r.DesiredResourceId))
                .ExecuteDeleteOnAnyProviderAsync(dbContext, cancellationToken);

            if (numRemoved > 0)
                applicationInstanceStatusCache.Remove(applicationInstanceId);

            return numRemoved;
        }

        /// <summary>
        /// Grouped and counted in the query. An instance with no rows is absent from the dictionary
        /// rather than mapped to zero.
        /// </summary>
        public async Task<Dictionary<ApplicationInstanceId, int>> GetResourceCountPerApplicationInstance(ICollection<ApplicationInstanceId> applicationInstanceIds, CancellationToken cancellationToken)
        {
            return await dbContext.AppliedKubernetesMonitoredResources
                .AsNoTracking()
                .Where(x => applicationInstanceIds.Contains(x.ApplicationInstanceId))
                .GroupBy(res => res.ApplicationInstanceId)
                .Select(grp => new { grp.Key, Count = grp.Count(), })
                .ToDictionaryAsync(group => group.Key,
                                   group => group.Count,
                                   cancellationToken);
        }

        public async Task<Dictionary<ApplicationInstanceId, HealthStatusCode[]>> GetDistinctHealthStatusesPerApplicationInstance(ICollection<ApplicationInstanceId> applicationInstanceIds, CancellationToken cancellationToken)
        {
            // All matching rows are loaded and then grouped in memory by instance, each instance
            // mapping to its distinct health codes. Instances with no rows are absent.
            var resources = await dbContext.AppliedKubernetesMonitoredResources
                .AsNoTracking()
                .Where(x => applicationInstanceIds.Contains(x.ApplicationInstanceId))
                .ToListAsync(cancellationToken);
            return resources
                .GroupBy(res => res.ApplicationInstanceId, resource => resource.HealthStatus)
                .ToDictionary(
                    group => group.Key,
                    group => group.Select(g => g.Code).Distinct().ToArray());
        }

        /// <summary>
        /// Checks that each listed desired ID exists for the instance and source with the expected
        /// type. It returns one entry per ID that is missing or stored with another type,
        /// present-list entries first, then missing, then unknown. Matching IDs yield nothing.
        /// </summary>
        public async Task<UnexpectedAppliedResource[]> EnsureResourcesAreExpectedTypes(
            ApplicationInstanceId applicationInstanceId,
            ResourceSourceId resourceSourceId,
            ICollection<DesiredResourceId> presentDesiredResourceIds,
            ICollection<DesiredResourceId> missingDesiredResourceIds,
            ICollection<DesiredResourceId> unknownDesiredResourceIds,
            CancellationToken cancellationToken)
        {
            var allIds = presentDesiredResourceIds
                .Concat(missingDesiredResourceIds)
                .Concat(unknownDesiredResourceIds)
                .ToArray();

            // Reads the stored type name for each desired ID, which is later compared as a string
            // against the enum names.
            var actual = await dbContext.AppliedKubernetesMonitoredResources
                                        .Where(r => r.ApplicationInstanceId == applicationInstanceId
                                                    && r.ResourceSourceId == resourceSourceId
                                                    && allIds.Contains(r.DesiredResourceId))
                                        .Select(x => new { x.DesiredResourceId, Type = EF.Property<string>(x, "AppliedKubernetesMonitoredResourceType") })
                                        .ToDictionaryAsync(x => x.DesiredResourceId, x => x.Type, cancellationToken);

            // Example: D1 is expected Present but stored as Missing, so it gives an entry with
            // expected Present and ActualType Missing. An ID with no row at all gives an entry
            // with ActualType unset.
            static UnexpectedAppliedResource? TryGetMismatch(Dictionary<DesiredResourceId, string> actualTypes, DesiredResourceId expectedId, ObservabilityDbContext.AppliedKubernetesMonitoredResourceType expectedType)
            {
                if (!actualTypes.TryGetValue(expectedId, out var actualType))
                    return new UnexpectedAppliedResource(expectedId, expectedType.ToString());

                if (actualType != expectedType.ToString())
                    return new UnexpectedAppliedResource(expectedId, expectedType.ToString()) { ActualType = actualType };

                return null;
            }

            // An ID listed under two different expected types is checked against each, so at least
            // one of the two checks reports a mismatch.
            return presentDesiredResourceIds.Select(expectedId => TryGetMismatch(actual, expectedId, ObservabilityDbContext.AppliedKubernetesMonitoredResourceType.Present))
                                      .Concat(missingDesiredResourceIds.Select(expectedId => TryGetMismatch(actual, expectedId, ObservabilityDbContext.AppliedKubernetesMonitoredResourceType.Missing)))
                                      .Concat(unknownDesiredResourceIds.Select(expectedId => TryGetMismatch(actual, expectedId, ObservabilityDbContext.AppliedKubernetesMonitoredResourceType.Unknown)))
                                      .Where(x => x != null)
                                      .Select(x => x!)
                                      .ToArray();
        }
    }
}
