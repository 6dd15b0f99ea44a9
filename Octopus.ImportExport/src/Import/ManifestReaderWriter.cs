/*
 * Reads and writes an export's manifest.json through a JSON serializer whose master key is derived
 * from the given password, so each instance is bound to one password. The manifest can be loaded
 * from or written to a staging directory, or read directly from the import archive without
 * extracting it. The Factory delegate lets callers create one instance per password.
 */
using System.IO;
using Newtonsoft.Json;
using Octopus.Core.Resources;
using Octopus.Core.RelationalStorage;
using Octopus.Core.Security.MasterKey;
using Octopus.Data.Model;
using Octopus.Server.MessageContracts.Features.Spaces;
using Octopus.Shared.Util;

namespace Octopus.ImportExport.Import
{
    public class ManifestReaderWriter : IManifestReaderWriter
    {
        readonly IOctopusFileSystem fileSystem;
        readonly JsonSerializer jsonSerializer;
        readonly IExportExtractorFactory exportExtractorFactory;
        readonly ZipEntryReader zipEntryReader;

        public ManifestReaderWriter(IOctopusFileSystem fileSystem,
            IRelationalStorageSerializationConvertersRegistry convertersRegistry,
            SensitiveString password,
            IExportExtractorFactory exportExtractorFactory,
            ZipEntryReader zipEntryReader)
        {
            this.fileSystem = fileSystem;
            this.exportExtractorFactory = exportExtractorFactory;
            this.zipEntryReader = zipEntryReader;

            var masterKey = StoredMasterKeyEncryption.FromPassword(password.Value, true);
            jsonSerializer = JsonSettings.CreateDocumentSerializer(masterKey, convertersRegistry);
        }

        public ExportManifest LoadManifest(string stagingPath)
        {
            return jsonSerializer.Deserialize<ExportManifest>(fileSystem.ReadAllText(GetFilePath(stagingPath)));
        }

        public void WriteManifest(ExportManifest manifest, string stagingPath)
        {
            // Uses consistent line endings and replaces any manifest already in the staging
            // directory.
            var json = jsonSerializer.SerializeWithConsistentLineEndings(manifest);
            fileSystem.OverwriteFile(GetFilePath(stagingPath), json);
        }

        static string GetFilePath(string stagingPath) => Path.Combine(stagingPath, "manifest.json");

        public ExportManifest ReadManifestFromZip(ProjectImportSource projectImportSource, SpaceId spaceId)
        {
            // The archive stream comes from a new extractor for the source and space, and it is
            // disposed once the entry has been read.
            using var stream = exportExtractorFactory.GetExtractor(projectImportSource, spaceId).GetArchive();
            var exportManifestJsonFile = zipEntryReader.ReadZipEntry(stream, "manifest.json");
            return jsonSerializer.Deserialize<ExportManifest>(exportManifestJsonFile);
        }

        public delegate ManifestReaderWriter Factory(SensitiveString password);
    }
}
