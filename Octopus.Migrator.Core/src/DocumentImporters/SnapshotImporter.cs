/*
 * Base for importers of snapshot documents, adding helpers that subclasses call while converting.
 * RemapSelectedPackages rebuilds a snapshot's package selections from the source JSON.
 * MapLibraryVariableSetSnapshot remaps both IDs of a library variable set reference and yields
 * null when either cannot be mapped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using Octopus.Core.Model;
using Octopus.Core.Model.Projects;
using Octopus.Core.Validation;
using Octopus.Data.Model;
using Octopus.Diagnostics;
using Octopus.Migrator.Core.ImportProcess;
using Octopus.Server.MessageContracts.Features.Projects;
using Octopus.Server.MessageContracts.Features.Projects.Releases;

#nullable disable
namespace Octopus.Migrator.Core.DocumentImporters;

public abstract class SnapshotImporter<TDocument, TKey> :
    ConventionBasedImporter<TDocument, TKey>
    where TDocument : class, IId<TKey>, ISnapshot
{
    protected SnapshotImporter(IDocumentValidator<TDocument> validator, ISystemLog systemLog)
        : base(systemLog, validator)
    {
    }

    /// <summary>
    /// Joins parts with underscores, so MakeKey("a", 1) gives "a_1"; null parts become empty
    /// segments.
    /// </summary>
    protected static string MakeKey(params object[] objects) => string.Join("_", objects);

    protected void RemapSelectedPackages(ImportedDocument source, ISnapshot snapshot)
    {
        // Despite its name, key holds the deserialized SelectedPackages list; action name, package
        // reference name and version are copied as they are, with no ID remapping.
        var key = source.Json.Value<JArray>("SelectedPackages").ToObject<List<SelectedPackage>>();
        // Clearing first makes the snapshot's selections exactly those in the source, so nothing
        // stale from the converted document remains.
        snapshot.SelectedPackages.Clear();
        foreach (var selectedPackage in key)
        {
            snapshot.SelectedPackages.Add(new PackageStepVersion(
                selectedPackage.ActionName,
                selectedPackage.PackageReferenceName,
                selectedPackage.Version));
        }
    }

    protected LibraryVariableSetSnapshot MapLibraryVariableSetSnapshot(ImportContext context,
        LibraryVariableSetSnapshot libraryVariableSetSnapshot,
        ImportedDocument source)
    {
        var libraryVariableSetId = RemapOrLogWarning(context, libraryVariableSetSnapshot.LibraryVariableSetId, source.SourceId,
            source.SourceSpaceId);
        var variableSetSnapshotId = RemapOrLogWarning(context, libraryVariableSetSnapshot.VariableSetSnapshotId, source.SourceId,
            source.SourceSpaceId);

        // Callers must handle a null result, which comes back when either ID remaps to null or
        // empty.
        if (string.IsNullOrEmpty(libraryVariableSetId) || string.IsNullOrEmpty(variableSetSnapshotId))
            return null;

        return new LibraryVariableSetSnapshot(libraryVariableSetId, variableSetSnapshotId);
    }
}
