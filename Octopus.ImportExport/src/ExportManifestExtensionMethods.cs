/*
 * Splits a manifest by document type: one helper returns a copy without package reference entries,
 * and the other pulls out just their wrapped ExportPackageReference objects.
 */
using System.Collections.Generic;
using System.Linq;
using Octopus.ImportExport.DocumentSources;

namespace Octopus.ImportExport;

internal static class ExportManifestExtensionMethods
{
    internal static ExportManifest WithoutPackageReferences(this ExportManifest manifest)
    {
        var entries = manifest.Entries.Where(x => x.DocumentType != nameof(ExportPackageReference));
        // Schema versions carry over unchanged, and the lazy filter is materialised by the
        // ExportManifest constructor's ToList.
        return new ExportManifest(manifest.SchemaVersions, entries);
    }

    internal static IReadOnlyList<ExportPackageReference> PackageReferencesOnly(this ExportManifest manifest)
    {
        // Each package reference entry must carry its Document wrapper, because the wrapped object
        // is cast directly.
        return manifest.Entries
            .Where(x => x.DocumentType == nameof(ExportPackageReference))
            .Select(pr => (ExportPackageReference)pr.Document!.Document)
            .ToList();
    }
}
