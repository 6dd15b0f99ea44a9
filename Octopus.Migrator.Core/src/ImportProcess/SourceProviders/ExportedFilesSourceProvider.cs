/*
 * Reads an export directory as an import source, with three readers. Every *.json file becomes an
 * ImportedDocument when its root is an object with a document type. Files under Attachments become
 * attachments, and a leading Spaces- name segment is taken as their space. Each file in TaskLogs
 * is streamed line by line. All three are lazy iterators, so files open only as the caller
 * enumerates, and documents share one serializer built from the given settings plus the master-key
 * encryption.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Octopus.Core.Security.MasterKey;
using Octopus.Diagnostics;
using Octopus.Server.MessageContracts.Features.Spaces;
using Octopus.Shared.Util;

namespace Octopus.Migrator.Core.ImportProcess.SourceProviders;

public class ExportedFilesSourceProvider : IImportedDocumentSource
{
    readonly string directoryPath;
    readonly IMasterKeyEncryption encryption;
    readonly JsonSerializerSettings jsonSerializerSettings;
    readonly IOctopusFileSystem fileSystem;
    readonly ISystemLog systemLog;

    public ExportedFilesSourceProvider(string directoryPath, IMasterKeyEncryption encryption, IOctopusFileSystem fileSystem, JsonSerializerSettings jsonSerializerSettings, ISystemLog systemLog)
    {
        this.directoryPath = directoryPath;
        this.encryption = encryption;
        this.fileSystem = fileSystem;
        this.jsonSerializerSettings = jsonSerializerSettings;
        this.systemLog = systemLog;
    }

    /// <summary>
    /// Builds one document from a JSON string; the cast throws when the root is not an object,
    /// whereas ReadDocuments silently skips such files.
    /// </summary>
    public ImportedDocument CreateDocument(string json)
    {
        var serializer = JsonSerializer.Create(jsonSerializerSettings);
        return new ImportedDocument((JObject)JToken.Parse(json), serializer, encryption);
    }

    public IEnumerable<ImportedDocument> ReadDocuments()
    {
        var contents = fileSystem.EnumerateFilesRecursively(directoryPath, "*.json");
        var serializer = JsonSerializer.Create(jsonSerializerSettings);
        foreach (var file in contents)
        {
            // The comparison ignores case, so METADATA.JSON in any subfolder is skipped too.
            if (String.Equals(Path.GetFileName(file), "metadata.json", StringComparison.OrdinalIgnoreCase))
                continue; // Skip metadata files

            systemLog.TraceFormat("Processing {0}", file);
            using (StreamReader streamReader = File.OpenText(file))
            using (JsonTextReader reader = new JsonTextReader(streamReader))
            {
                // The first Read moves onto the root token; files whose root is an array or
                // scalar, and empty files, are skipped without a warning.
                reader.Read();
                if (reader.TokenType != JsonToken.StartObject)
                    continue;

                if (JToken.ReadFrom(reader) is JObject content)
                {
                    // FromSourceFile records the path so later messages can point back to the
                    // file.
                    var importedDocument = new ImportedDocument(content, serializer, encryption).FromSourceFile(file);
                    // A document with no type is logged as a warning and left out rather than
                    // failing the whole read.
                    if (importedDocument.DocumentType != null)
                    {
                        systemLog.TraceFormat("Found {0} {1} (in {2})", file, importedDocument.SourceId, importedDocument.SourceSpaceId);
                        yield return importedDocument;
                    }
                    else
                    {
                        systemLog.WarnFormat("DocumentType missing for {0}, sourceId={1}", file, importedDocument.SourceId);
                    }
                }
            }
        }
    }

    public IEnumerable<ImportedAttachment> ReadAttachments()
    {
        var attachmentsPath = Path.Combine(directoryPath, "Attachments");
        if (!fileSystem.DirectoryExists(attachmentsPath))
            yield break;

        var allFiles = fileSystem.EnumerateFilesRecursively(attachmentsPath, "*.*");
        foreach (var file in allFiles)
        {
            systemLog.TraceFormat("Processing {0}", file);
            // Each attachment is read fully into memory before it is yielded.
            var content = System.IO.File.ReadAllBytes(file);
            var fileName = Path.GetFileName(file);
            SpaceId? spaceId = null;

            // Example: "Spaces-1.logo.png" splits into three parts, so the space id comes from
            // "Spaces-1" and the name becomes "logo.png"; a name with no dot keeps a null space.
            var filenameParts = fileName.Split('.');
            if (filenameParts.Length > 1 && filenameParts[0].StartsWith("Spaces-", StringComparison.OrdinalIgnoreCase))
            {
                spaceId = SpaceIdExtensionMethods.ToSpaceId(filenameParts[0]);
                fileName = String.Join(".", filenameParts.Skip(1));
            }

            yield return new ImportedAttachment(content, fileName, spaceId);
        }
    }

    public IEnumerable<string> GetTaskLogLines()
    {
        var rootPath = Path.Combine(directoryPath, "TaskLogs");
        if (!fileSystem.DirectoryExists(rootPath))
            yield break;

        // Only files directly inside TaskLogs are read, unlike the recursive scans above.
        var taskLogFiles = fileSystem.EnumerateFiles(rootPath);
        foreach (var file in taskLogFiles)
        {
            systemLog.TraceFormat("Processing {0}", file);
            using (var reader = File.OpenText(file))
            {
                var counter = 0;
                string? line;
                while ((line = reader.ReadLine()) != null)
                {
                    // The reader stays open while the caller holds this line, and closes once the
                    // file ends or enumeration is disposed.
                    yield return line;
                    counter++;
                    // The counter restarts for each file, so progress is logged every 10,000 lines
                    // of that file.
                    if (counter % 10000 == 0)
                        systemLog.VerboseFormat("Reading log line {0}", counter);
                }
            }
        }
    }
}
