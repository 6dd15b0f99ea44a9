/*
 * Builds the manifest that describes an export and checks an extracted export folder against it.
 * BuildManifest turns each wrapped document into a ManifestEntry, attaching the wrapper only for
 * full exports, and stamps the result with schema versions read from the database.
 * ValidateManifest compares a stored checksum with the hash of manifest.json, reports .json files
 * that are undeclared or missing, and rehashes each declared file against its recorded hash.
 * Mismatches only produce warnings, and none of them stops the validation.
 */
using System.IO;
using System.Linq;
using Octopus.CoreUtilities.Extensions;
using Octopus.Data.Model;
using Octopus.Server.Extensibility.HostServices.Diagnostics;
using Octopus.Shared.Util;

namespace Octopus.ImportExport
{
    internal interface IExportManifestProvider
    {
        void ValidateManifest(string path, ExportManifest manifest, ITaskLog taskLog);
        ExportManifest BuildManifest(ExportDocument[] documents);
    }

    internal class ExportManifestProvider : IExportManifestProvider
    {
        private readonly IExportManifestDbSchemaProvider schemaProvider;
        private readonly IOctopusFileSystem fileSystem;

        public ExportManifestProvider(IExportManifestDbSchemaProvider schemaProvider, IOctopusFileSystem fileSystem)
        {
            this.schemaProvider = schemaProvider;
            this.fileSystem = fileSystem;
        }

        public ExportManifest BuildManifest(ExportDocument[] documents)
        {
            var entries = documents.Select(d =>
            {
                // The id comes from the export model when present, otherwise from the document,
                // and is read dynamically and turned into a string so any key type fits; an object
                // without an Id member fails at runtime.
                var id = ((dynamic)(d.ExportModelDocument ?? d.Document)).Id.ToString();
                // Only INamed documents get a name; the rest leave it null.
                var name = (d.Document as INamed)?.Name;
                return new ManifestEntry
                {
                    Id = id,
                    DocumentType = d.DocumentType.Name,
                    Name = name,
                    ExportType = d.ExportType,
                    Document = d.ExportType == ExportType.FullDocument ? d : null,
                    ParentId = (d as IOwnedExportDocument)?.ParentId
                };
            });
            // The entry projection runs here, and DocumentSource and Hash stay unset at this
            // point.
            return new ExportManifest(schemaProvider.GetSchemaVersions(), entries.ToArray());
        }

        public void ValidateManifest(string path, ExportManifest manifest, ITaskLog taskLog)
        {
            taskLog.Info("Validating export package");

            //validate the manifest hasn't been tampered with
            var checkSum = fileSystem.ReadFile(Path.Combine(path, "checksum"));
            var manifestHash = HashCalculator.Hash(fileSystem.ReadFile(Path.Combine(path, "manifest.json")));
            // A mismatch is only logged, and validation goes on with the remaining checks.
            if (checkSum != manifestHash)
                taskLog.Warn("Detected that the data manifest has been modified from the original that was exported");

            //look to see if there are any files in the dump that weren't declared
            var filesInDirectory = new HashSet<string>(fileSystem.EnumerateFiles(path, "*.json").Select(Path.GetFileName).Where(x => x != "manifest.json"));
            // Entries without a DocumentSource contribute nothing to the declared set.
            var filesInManifest = manifest.Entries.Select(e => e.DocumentSource).WhereNotNull().ToHashSet();

            foreach (var file in filesInDirectory.Where(f => !filesInManifest.Contains(f)))
                taskLog.Warn($"Detected file '{file}' that was not in the original manifest");

            //look to see if any of the files in the manifest have been removed or tamped with
            var i = 0;
            foreach (var doc in manifest.Entries)
            {
                i++;
                // An entry with a null DocumentSource is never found in the set, so it is reported
                // as removed.
                if (!filesInDirectory.Contains(doc.DocumentSource))
                {
                    taskLog.Warn($"Detected that file '{doc.DocumentSource}', for '{doc.Name}', was exported but has been removed");
                    continue;
                }

                // The using declaration closes each file at the end of its own iteration.
                using var fileStream = fileSystem.OpenFile(Path.Combine(path, doc.DocumentSource), FileAccess.Read, FileShare.Read);
                var fileHash = HashCalculator.Hash(fileStream);
                if (fileHash != doc.Hash)
                {
                    taskLog.Warn($"Detected that the data for '{doc.Name}' has been modified from the original that was exported");
                }
                // Progress is logged every 1000 entries, e.g. at 1000 and 2000 of 2500; missing
                // entries still advance i, but if the 1000th entry is missing its message is
                // skipped by the continue.
                if (i % 1000 == 0)
                    taskLog.Info($"Validated {i}/{manifest.Entries.Count} documents");
            }
            taskLog.Info("Validation complete");
        }
    }

    public class ExportManifest
    {
        public const string MagicValue = "Cephalopod";

        public ExportManifest(string[] schemaVersions, IEnumerable<ManifestEntry> entries)
        {
            SchemaVersions = schemaVersions;
            Entries = entries.ToList();
            // Hello always holds MagicValue wrapped as a SensitiveString.
            Hello = MagicValue.ToSensitiveString();
        }

        /// <summary>
        /// Lets Newtonsoft.Json create an instance from JSON without going through the public
        /// constructor.
        /// </summary>
        [Newtonsoft.Json.JsonConstructor]
        ExportManifest() { }

        public string[] SchemaVersions { get; set; }
        public ICollection<ManifestEntry> Entries { get; private set; }
        public SensitiveString Hello { get; private set; }
    }

    public class ManifestEntry
    {
        public string? Id { get; set; }
        public string Name { get; set; }
        public string? DocumentType { get; set; }
        public ExportType ExportType { get; set; }

        public string? DocumentSource { get; set; }

        /// <summary>
        /// The wrapper is never written to JSON, so a deserialized entry has a null Document.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public ExportDocument? Document { get; set; }
        public string? ParentId { get; set; }
        public string? Hash { get; set; }
    }
}
