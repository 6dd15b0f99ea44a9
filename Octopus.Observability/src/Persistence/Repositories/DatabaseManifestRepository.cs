/*
 * Stores Kubernetes manifests in the Observability database, one row per manifest Id taken from a
 * ManifestAttachmentKey. Existence checks, reads and single deletes treat a null Id as absent and
 * return quietly, while a write with a null Id throws. Writes convert the manifest with a
 * CompressedEncryptedBinaryConverter built on the master key encryption, then upsert it with raw
 * SQL on relational providers or through tracked entities otherwise. CleanupOrphans deletes rows
 * that no monitored resource references and logs how many went.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Octopus.Core.Extensions;
using Octopus.Core.Features.Kubernetes;
using Octopus.Core.Persistence;
using Octopus.Core.Persistence.Database.Functions.Relational.Queryable;
using Octopus.Core.Security.MasterKey;
using Octopus.Observability.Models;
using Octopus.Server.MessageContracts.Features.Kubernetes;
using Serilog;
using KubernetesTinyTypes = Octopus.Server.MessageContracts.Features.Kubernetes.KubernetesTinyTypes;

namespace Octopus.Observability.Persistence.Repositories;

public class DatabaseManifestRepository : IDatabaseManifestRepository
{
    private readonly ObservabilityDbContext dbContext;
    private readonly IMasterKeyEncryption masterKeyEncryption;
    private readonly ILogger logger;

    public DatabaseManifestRepository(ObservabilityDbContext dbContext, IMasterKeyEncryption masterKeyEncryption, ILogger logger)
    {
        this.dbContext = dbContext;
        this.masterKeyEncryption = masterKeyEncryption;
        this.logger = logger;
    }

    public bool Exists(ManifestAttachmentKey key)
    {
        // A null Id can match no row, so it is reported missing without a query.
        if (key.ManifestId == null)
            return false;
        return dbContext.KubernetesManifests
            .Any(a => a.Id == key.ManifestId);
    }

    public async Task<KubernetesTinyTypes.ManifestWithSensitiveValues?> TryGetManifest(ManifestAttachmentKey key, CancellationToken cancellationToken)
    {
        if (key.ManifestId == null)
            return null;

        // FirstOrDefaultAsync yields null when no row has the Id, and the null-conditional below
        // passes that null on to the caller.
        var manifestEntity = await dbContext.KubernetesManifests
            .Where(a => a.Id == key.ManifestId)
            .FirstOrDefaultAsync(cancellationToken);

        return manifestEntity?.Manifest;
    }

    public async Task TryWriteManifest(ManifestAttachmentKey key, KubernetesTinyTypes.ManifestWithSensitiveValues manifest, CancellationToken cancellationToken)
    {
        // Unlike the read and delete methods, a write cannot proceed without an Id, so it throws
        // instead of returning.
        if (key.ManifestId == null)
            throw new ArgumentNullException(nameof(key.ManifestId));
                
        // Parameters passed to raw SQL get no EF value conversion, so the manifest is turned into
        // its stored binary form here before the upsert.
        var convertFromProviderExpression = new CompressedEncryptedBinaryConverter<KubernetesTinyTypes.ManifestWithSensitiveValues>(masterKeyEncryption);

        var convertFromProviderExpressionCompiled = convertFromProviderExpression.ConvertToProviderTyped;

        var converted = convertFromProviderExpressionCompiled(manifest);
        
        // Update first, insert only when no row matched. ROWLOCK and UPDLOCK hold the key range
        // until commit, so two concurrent writers for one Id both end in one row rather than a
        // duplicate-key insert.
        // EF Core's InMemory provider (which the context runs on here) runs no SQL: there the same
        // update or insert is made through the context.
        if (!dbContext.Database.IsRelational())
        {
            // Looking the Id up first lets an existing row be changed in place rather than adding
            // a second entity with the same key.
            var existing = await dbContext.KubernetesManifests.FirstOrDefaultAsync(m => m.Id == key.ManifestId, cancellationToken);
            if (existing == null)
                dbContext.Add(new KubernetesManifest(key.ManifestId, manifest));
            else
                dbContext.Entry(existing).Property(m => m.Manifest).CurrentValue = manifest;
            // A single SaveChangesAsync commits whichever of the add or the property change was
            // made.
            await dbContext.SaveChangesAsync(cancellationToken);
        }
        else
        await dbContext.Database.ExecuteSqlRawAsync(@"BEGIN TRANSACTION;

SET NOCOUNT ON;

UPDATE [Observability].KubernetesManifests WITH (ROWLOCK, UPDLOCK)
SET Manifest = {1}
WHERE Id = {0};

IF (@@ROWCOUNT = 0)
BEGIN
    INSERT INTO [Observability].KubernetesManifests (Id, Manifest)
    VALUES ({0}, {1});
END
COMMIT TRANSACTION;", new object[] { key.ManifestId!.Value, converted }, cancellationToken);
    }

    public async Task TryDeleteManifest(ManifestAttachmentKey key, CancellationToken cancellationToken)
    {
        if (key.ManifestId == null)
            return;

        // The delete runs as one statement without loading entities; a null Id has already
        // returned above.
        await dbContext.KubernetesManifests
            .Where(m => m.Id == key.ManifestId)
            .ExecuteDeleteOnAnyProviderAsync(dbContext, cancellationToken);
    }

    public async Task TryDeleteManyManifests(ICollection<ManifestAttachmentKey> keys, CancellationToken cancellationToken)
    {
        // Null Ids are not filtered out, and an empty keys collection makes the Contains test
        // match nothing, so no rows are deleted.
        var ids = keys.Select(a => a.ManifestId);
        await dbContext.KubernetesManifests
            .Where(m => ids.Contains(m.Id))
            .ExecuteDeleteOnAnyProviderAsync(dbContext, cancellationToken);
    }
    
    public async Task CleanupOrphans(CancellationToken cancellationToken)
    {
        // A manifest is orphaned only when neither child nor present monitored resources reference
        // its Id; for example, a manifest referenced by a child resource alone is kept.
        var deleted = await dbContext.KubernetesManifests
            .WithTableHints(TableHint.RowLock, TableHint.UpdLock)
            .Where(m => !dbContext.ChildKubernetesMonitoredResources.Select(r => r.ManifestId).Contains(m.Id))
            .Where(m => !dbContext.PresentKubernetesMonitoredResources.Select(r => r.ManifestId).Contains(m.Id))
            .ExecuteDeleteOnAnyProviderAsync(dbContext, cancellationToken);
        
        // The count logged is the number of rows the delete reports as removed.
        logger.Information("Found and deleted {Count} orphaned records in the {Repository}", deleted, nameof(DatabaseManifestRepository));
    }
}
