/*
 * Stores Kubernetes JSON patches in the observability database, keyed by the patch Id carried in a
 * JsonPatchAttachmentKey. When that Id is null, the check and read methods return false or null
 * and delete does nothing, but a write throws. Writes turn the patch into compressed, encrypted
 * bytes and upsert them with raw SQL on relational providers, or through tracked entities
 * otherwise. CleanupOrphans removes every patch that no present monitored resource references.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Octopus.Core.Extensions;
using Octopus.Core.Features.Kubernetes;
using Octopus.Core.Persistence.Database.Functions.Relational.Queryable;
using Octopus.Core.Security.MasterKey;
using Octopus.Observability.Models;
using Octopus.Server.MessageContracts.Features.Kubernetes;
using Serilog;
using KubernetesTinyTypes = Octopus.Server.MessageContracts.Features.Kubernetes.KubernetesTinyTypes;

namespace Octopus.Observability.Persistence.Repositories;

public class DatabaseJsonPatchRepository(ObservabilityDbContext dbContext, IMasterKeyEncryption masterKeyEncryption, ILogger logger) : IDatabaseJsonPatchRepository
{
    public bool Exists(JsonPatchAttachmentKey key)
    {
        if (key.JsonPatchId is null)
        {
            return false;
        }

        // Only tests whether a row with this Id exists; the patch content is not loaded.
        return dbContext.KubernetesJsonPatches.Any(a =>a.Id == key.JsonPatchId);
    }

    public async Task<KubernetesTinyTypes.JsonPatchWithSensitiveValues?> TryGetJsonPatch(JsonPatchAttachmentKey key, CancellationToken cancellationToken)
    {
        if (key.JsonPatchId is null)
        {
            return null;
        }

        var result = await dbContext.KubernetesJsonPatches.FirstOrDefaultAsync(a =>a.Id == key.JsonPatchId, cancellationToken);
      
        // Yields null both when no row matches and when the key carries no Id, so callers see the
        // same result for either case.
        return result?.JsonPatch;
    }

    public async Task TryWriteJsonPatch(
        JsonPatchAttachmentKey key,
        KubernetesTinyTypes.JsonPatchWithSensitiveValues jsonPatch,
        CancellationToken cancellationToken)
    {
        if (key.JsonPatchId is null)
        {
            // Unlike the read and delete methods, a missing Id here is an error rather than a
            // no-op.
            throw new ArgumentNullException(nameof(key.JsonPatchId));
        }
        
        var converter = new CompressedEncryptedBinaryConverter<KubernetesTinyTypes.JsonPatchWithSensitiveValues>(
            masterKeyEncryption);
        
        // The raw SQL below takes its patch as a byte parameter, so the patch is converted to its
        // compressed, encrypted form before the query runs.
        var convertToProvider = converter.ConvertToProviderTyped;
        var bytes = convertToProvider(jsonPatch);

        // Update-then-insert inside one transaction; UPDLOCK and ROWLOCK hold the row so two
        // concurrent writers for the same Id do not both see zero rows and insert duplicates.
        // NOCOUNT keeps row-count messages out of the result.
        // EF Core's InMemory provider (which the context runs on here) runs no SQL: there the same
        // update or insert is made through the context.
        if (!dbContext.Database.IsRelational())
        {
            var existing = await dbContext.KubernetesJsonPatches.FirstOrDefaultAsync(p => p.Id == key.JsonPatchId, cancellationToken);
            // With no row, a new entity is added; otherwise only the JsonPatch property is changed
            // on the tracked row, and SaveChangesAsync then stores either change.
            if (existing == null)
                dbContext.Add(new KubernetesJsonPatch(key.JsonPatchId, jsonPatch));
            else
                dbContext.Entry(existing).Property(p => p.JsonPatch).CurrentValue = jsonPatch;
            await dbContext.SaveChangesAsync(cancellationToken);
        }
        else
        await dbContext.Database.ExecuteSqlRawAsync(@"BEGIN TRANSACTION;

SET NOCOUNT ON;

UPDATE [Observability].KubernetesJsonPatches WITH (ROWLOCK, UPDLOCK)
SET JsonPatch = {1}
WHERE Id = {0};

IF (@@ROWCOUNT = 0)
BEGIN
    INSERT INTO [Observability].KubernetesJsonPatches (Id, JsonPatch)
    VALUES ({0}, {1});
END
COMMIT TRANSACTION;", [key.JsonPatchId.Value, bytes], cancellationToken);
    }

    public async Task TryDeleteJsonPatch(JsonPatchAttachmentKey key, CancellationToken cancellationToken)
    {
        if (key.JsonPatchId is null)
        {
            return;
        }
        
        // Deletes every row matching the Id; an Id with no stored row matches nothing.
        await dbContext.KubernetesJsonPatches.Where(a =>a.Id == key.JsonPatchId).ExecuteDeleteOnAnyProviderAsync(dbContext, cancellationToken);
    }

    public async Task CleanupOrphans(CancellationToken cancellationToken)
    {
        // For example, with stored patches A, B and C and present resources referencing only A,
        // rows B and C are deleted and count is 2; row and update lock hints are requested on the
        // delete.
        var count = await dbContext.KubernetesJsonPatches.WithTableHints(TableHint.RowLock, TableHint.UpdLock)
            .Where(m => !dbContext.PresentKubernetesMonitoredResources.Select(r => r.JsonPatchId).Contains(m.Id))
            .ExecuteDeleteOnAnyProviderAsync(dbContext, cancellationToken);
        logger.Information("Found and deleted {Count} orphaned records in the {Repository}", count, nameof(DatabaseJsonPatchRepository));
    }
}
