/*
 * Carries the library variable set snapshots that releases reference through export and import.
 * Export gathers the distinct library variable set ids and snapshot ids across the given releases
 * and hands the sets to the library variable set source. It then loads the snapshot documents and
 * walks the newly processed ones for the entities they reference. Import first imports the owning
 * sets to get an id mapping. It then rebuilds each snapshot in the target space under the mapped
 * owner, reusing an unchanged frozen snapshot or inserting a new one, and rewrites the release's
 * snapshot list to target ids.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Octopus.Core.Migrator;
using Octopus.Core.Model;
using Octopus.Core.Model.Projects;
using Octopus.Core.Model.Variables;
using Octopus.Core.Serialization;
using Octopus.ImportExport.DocumentSources.VariableDocumentSources;
using Octopus.Server.Extensibility.HostServices.Diagnostics;
using Octopus.Server.MessageContracts.Features.Projects.Releases;
using Octopus.Shared.Util;
using Octopus.TinyTypes;

namespace Octopus.ImportExport.DocumentSources;

/// <summary>
/// Snapshot-specific layer over VariableSetsDocumentSource; the unqualified helpers called below
/// (variable walking, variable mapping, Insert) come from that base.
/// </summary>
internal class LibraryVariableSetsSnapshotDocumentSource :
    VariableSetsDocumentSource<LibraryVariables>
{
    /// <summary>
    /// Used on both paths to handle the library variable sets that own the snapshots, always before
    /// the snapshots themselves.
    /// </summary>
    private readonly LibraryVariableSetDocumentSource libraryVariableSetDocumentSource;

    public LibraryVariableSetsSnapshotDocumentSource(LifecycleAwareEnvironmentDocumentSource environmentDocumentSource, ChannelDocumentSource channelDocumentSource, TenantDocumentSource tenantDocumentSource, TagSetDocumentSource tagSetDocumentSource,
        LibraryVariableSetDocumentSource libraryVariableSetDocumentSource, RunbookDocumentSource runbookDocumentSource,
        IEnumerable<IVariableDocumentSource> variableTypeDocumentSources, Lazy<ProjectDocumentSource> projectDocumentSource) : base(environmentDocumentSource,
        channelDocumentSource,
        tenantDocumentSource,
        tagSetDocumentSource,
        variableTypeDocumentSources,
        runbookDocumentSource, projectDocumentSource)
    {
        this.libraryVariableSetDocumentSource = libraryVariableSetDocumentSource;
    }

    public void ProcessEntityDocumentsForExport(ExportContext context, Release[] parents, ImportExportBreadcrumb exportBreadcrumb)
    {
        // Several releases can use the same set, so Distinct sends each set to the export once;
        // two releases both using set A give just [A].
        var libraryVariableSetIds = parents.SelectMany(r => r.LibraryVariableSetSnapshots.Select(lvs => lvs.LibraryVariableSetId))
            .Distinct()
            .ToArray();
        libraryVariableSetDocumentSource.ProcessDocumentsForExport(context, libraryVariableSetIds, exportBreadcrumb);

        var libraryVariableSnapshotIds = parents.SelectMany(r => r.LibraryVariableSetSnapshots.Select(lvs => new VariableSetDatabaseId(lvs.VariableSetSnapshotId)))
            .Distinct()
            .ToArray();

        // Every snapshot id must load (LoadManyRequired), and only the NewlyProcessed documents
        // from this call are walked for the entities their variables reference.
        var allExportedDocuments = context.DocumentProcessor.Process<LibraryVariables, VariableSetIdentifier>(
            () => context.LoadManyRequired<LibraryVariables, VariableSetIdentifier>(libraryVariableSnapshotIds)
                .Select(x => new ExportDocument<LibraryVariables, VariableSetIdentifier>(x)).ToArray(),
            exported => { }).NewlyProcessed;

        foreach (var exportDocument in allExportedDocuments)
        {
            ProcessEntityDocumentsFromVariablesForExport(context, exportDocument.Document, exportBreadcrumb);
        }
    }

    public void ImportDocuments(ImportContext context, ImportDocument<Release, ReleaseId> importedParent, Release targetRelease, ImportExportBreadcrumb importBreadcrumb)
    {
        var libraryVariableSetIds = importedParent.Document.LibraryVariableSetSnapshots.Select(x => x.LibraryVariableSetId).Distinct();

        // The mapping from source set ids to target ids is needed below to re-own each snapshot,
        // which is why the sets are imported first.
        var libraryVariableSetsMapping = libraryVariableSetDocumentSource.ImportDocuments(context, libraryVariableSetIds.ToArray(), importBreadcrumb: importBreadcrumb);

        // ToList forces the lazy Select to run here, so every snapshot is mapped, reused or
        // inserted before this method returns rather than whenever the list is first enumerated.
        importedParent.Document.LibraryVariableSetSnapshots = importedParent.Document.LibraryVariableSetSnapshots.Select(libraryVariableSetSnapshot => context.WithinLogContext<LibraryVariableSet, LibraryVariableSetSnapshot>(taskLog =>
        {
            var importedVariableSetSnapshot = context.DocumentProvider.GetRequired<LibraryVariables, VariableSetIdentifier>(new VariableSetDatabaseId(libraryVariableSetSnapshot.VariableSetSnapshotId))?.Document;
            // Space, owner and variables are all moved to target-side values before the comparison
            // below, so the snapshot is compared like for like with snapshots already in the
            // target.
            importedVariableSetSnapshot.ChangeSpaceId(targetRelease.SpaceId);
            importedVariableSetSnapshot.ChangeOwnerId(
                libraryVariableSetsMapping.GetMapping(libraryVariableSetSnapshot.LibraryVariableSetId).TargetId);
            importedVariableSetSnapshot.ReplaceAllVariables(MapImportedVariablesForLibraryVariables(context, importedVariableSetSnapshot.Variables, taskLog, importBreadcrumb));

            // Picks the newest frozen library snapshot for the same target owner, by highest
            // Version.
            var latestMatchingSnapshot = context.QueryExecutor.Query<LibraryVariables>()
                .Where(lvs => lvs.IsFrozen && lvs.OwnerType == VariableSetOwnerType.Library && lvs.OwnerId == importedVariableSetSnapshot.OwnerId)
                .OrderByDescending(lvs => lvs.Version)
                .FirstOrDefault();

            // When that snapshot has the same content, its id is reused and nothing is inserted,
            // so repeated imports do not pile up identical snapshots.
            if (latestMatchingSnapshot != null && !importedVariableSetSnapshot.HasChangedSinceLastSnapshot(latestMatchingSnapshot))
            {
                taskLog.Verbose($"Reusing matching library variable set snapshot {latestMatchingSnapshot.Id}");
                return new LibraryVariableSetSnapshot(libraryVariableSetsMapping.GetMapping(libraryVariableSetSnapshot.LibraryVariableSetId).TargetId, latestMatchingSnapshot.Id.ToLegacyStringId());
            }

            // No reusable match: a new snapshot id is derived from the owner's id string and the
            // snapshot content, set on the document, and the document is inserted.
            var snapshotId = IdManipulation.GenerateSnapshotId(VariableSet.GetIdStringForOwner(importedVariableSetSnapshot.OwnerId), importedVariableSetSnapshot);
            importedVariableSetSnapshot.WithId<LibraryVariables, VariableSetIdentifier>(new VariableSetDatabaseId(snapshotId));
            Insert(importedVariableSetSnapshot, context.QueryExecutor);
            taskLog.Info($"Created library variable set snapshot with {importedVariableSetSnapshot.Variables.Count} {"variable".Plural(importedVariableSetSnapshot.Variables.Count)}");

            return new LibraryVariableSetSnapshot(libraryVariableSetsMapping.GetMapping(libraryVariableSetSnapshot.LibraryVariableSetId).TargetId, snapshotId);
        })).ToList();
    }
}
