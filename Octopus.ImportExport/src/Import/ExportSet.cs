/*
 * Gives indexed access to an unpacked export held in a staging directory, where each document is
 * stored as "<id>.json" and listed in a manifest. The constructor loads the manifest once and
 * builds two in-memory lookups, by ID and by document type. Both lookups and the manifest are kept
 * in step when entries are added. Any change to the manifest, such as new schema versions or a new
 * file, rewrites the manifest to disk at once.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Octopus.Shared.Util;
using Octopus.Upgraders.ExportSet;

namespace Octopus.ImportExport.Import;

internal class ExportSet : IExportSet
{
    readonly IOctopusFileSystem fileSystem;
    readonly string stagingPath;
    readonly ExportManifest manifest;
    readonly IManifestReaderWriter manifestReaderWriter;

    /// <summary>
    /// These two lookups are built only from the manifest at construction. Later entries reach them
    /// only through AddManifestEntryToLookups.
    /// </summary>
    readonly IDictionary<string, ManifestEntry> entriesById;
    readonly IDictionary<string, List<ManifestEntry>> entriesByType;

    public ExportSet(IOctopusFileSystem fileSystem, string stagingPath, IManifestReaderWriter manifestReaderWriter)
    {
        this.fileSystem = fileSystem;
        this.stagingPath = stagingPath;
        this.manifestReaderWriter = manifestReaderWriter;
        manifest = manifestReaderWriter.LoadManifest(stagingPath);
        // ToDictionary throws if the manifest lists the same ID twice, so a set with duplicate IDs
        // cannot be opened.
        entriesById = manifest.Entries.ToDictionary(e => e.Id);
        entriesByType = manifest.Entries.ToLookup(e => e.DocumentType).ToDictionary(e => e.Key, e => e.ToList());
    }

    public string[] SchemaVersions
    {
        get => manifest.SchemaVersions;
        set
        {
            manifest.SchemaVersions = value;
            manifestReaderWriter.WriteManifest(manifest, stagingPath);
        }
    }

    /// <summary>
    /// Matches on id.ToString(), so a typed ID must render as the exact manifest ID string. The
    /// result is null when no entry matches.
    /// </summary>
    public IExportSetFile? TryGet<TKey>(TKey id)
    {
        if (entriesById.TryGetValue(id.ToString()!, out var entry))
        {
            return new ExportSetFile(entry.Id, ReadFile(entry));
        }

        return null;
    }

    /// <summary>
    /// Runs lazily, so each file is read only as the caller enumerates. An unknown document type
    /// yields an empty sequence.
    /// </summary>
    public IEnumerable<IExportSetFile> GetAll(string documentType)
    {
        if (!entriesByType.TryGetValue(documentType, out var entries))
            yield break;

        foreach (var entry in entries)
        {
            yield return new ExportSetFile(entry.Id, ReadFile(entry));
        }
    }

    /// <summary>
    /// Overwrites only the file content. An ID that is not in the manifest gets a file on disk, but
    /// TryGet and GetAll will not find it.
    /// </summary>
    public void SaveExportSetFile(string id, string json)
    {
        fileSystem.OverwriteFile(GetFilePath(id), json);
    }

    public void AddExportSetFile(string id, string documentType, string name, string json)
    {
        var entry = new ManifestEntry
        {
            Id = id,
            Name = name,
            DocumentType = documentType,
            ExportType = ExportType.FullDocument
        };

        // The lookups are updated first because entriesById.Add throws on a duplicate ID. In that
        // case nothing is written to disk and the manifest is left as it was.
        AddManifestEntryToLookups(id, documentType, entry);

        fileSystem.OverwriteFile(GetFilePath(entry.Id), json);
        manifest.Entries.Add(entry);
        manifestReaderWriter.WriteManifest(manifest, stagingPath);
    }

    void AddManifestEntryToLookups(string id, string documentType, ManifestEntry manifestEntry)
    {
        entriesById.Add(id, manifestEntry);

        if (!entriesByType.ContainsKey(documentType))
            entriesByType[documentType] = new List<ManifestEntry>();

        entriesByType[documentType].Add(manifestEntry);
    }

    /// <summary>
    /// Returns null for entries whose export type is not FullDocument, and also when the file is
    /// missing, so callers get an entry with no content rather than an error.
    /// </summary>
    string? ReadFile(ManifestEntry entry)
    {
        var path = GetFilePath(entry.Id);

        return entry.ExportType == ExportType.FullDocument && fileSystem.FileExists(path)
            ? fileSystem.ReadAllText(path)
            : null;
    }

    string GetFilePath(string documentId)
    {
        // For example, the ID "Projects-1" maps to "<stagingPath>/Projects-1.json".
        return Path.Combine(stagingPath, documentId + ".json");
    }
}
