/*
 * Builds the export zip in a fresh temporary directory and hands the finished file to the artifact
 * saver. Each full-document manifest entry is written as "{Id}.json", and the hash of its text is
 * stored on the entry. After that come the manifest, a checksum of the manifest text, and the
 * package and server versions. The temporary directory is deleted in the finally block whether or
 * not the export succeeds.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Octopus.Core.Properties;
using Octopus.Server.Extensibility.HostServices.Diagnostics;
using Octopus.Shared.Util;

namespace Octopus.ImportExport.Export;

public class ExportFileWriter : IExportFileWriter
{
    readonly IOctopusFileSystem fileSystem;
    readonly IExportArtifactSaver artifactSaver;

    public ExportFileWriter(
        IOctopusFileSystem fileSystem,
        IExportArtifactSaver artifactSaver)
    {
        this.fileSystem = fileSystem;
        this.artifactSaver = artifactSaver;
    }

    public async Task ExportDocuments(
        ExportSerializer exportSerializer,
        ExportManifest manifest,
        string dateStamp,
        ITaskLog taskLog,
        CancellationToken cancellationToken)
    {
        var rootStagingDirectory = fileSystem.CreateTemporaryDirectory();
        // The random suffix keeps two exports with the same date stamp from getting the same file
        // name.
        var name = $"Octopus-Export-{dateStamp}-{RandomStringGenerator.Generate(22)}.zip";

        try
        {
            var filePath = Path.Combine(rootStagingDirectory, name);

            // Disposing the ZipArchive at the end of its using block writes the archive's central
            // directory and, since leaveOpen isn't set, closes this stream too, so the file is
            // complete before SaveArtifact reads it.
            await using var fs = File.Open(filePath, FileMode.Create);
            using (var zipArchive = new ZipArchive(fs, ZipArchiveMode.Create))
            {
                // Only FullDocument entries that carry a document get a file in the zip; other
                // entries appear only in the manifest.
                foreach (var entry in manifest.Entries.Where(e => e is { ExportType: ExportType.FullDocument, Document: not null }))
                {
                    // Setting DocumentSource and Hash changes the manifest entries themselves,
                    // which is why the manifest is serialized only after this loop.
                    entry.DocumentSource = $"{entry.Id}.json";
                    entry.Hash = AddDocumentToZip(exportSerializer, taskLog, entry.Document!, zipArchive, entry.DocumentSource);
                }

                // Create a new document with the hashes before we save it
                var manifestHash = AddTextToZip(taskLog, zipArchive, "manifest.json", exportSerializer.SerializeObject(manifest));
                // The checksum file holds the hash of the manifest text that was just written.
                AddTextToZip(taskLog, zipArchive, "checksum", manifestHash);
                AddTextToZip(taskLog, zipArchive, "version", ExportPackageVersions.CurrentVersion.ToString());
                AddTextToZip(taskLog, zipArchive, "server-version", OctopusApplication.InformationalVersion);
            }

            await SaveArtifact(name, filePath, taskLog.CorrelationId, cancellationToken);
        }
        catch (Exception ex)
        {
            // Logged and rethrown; the finally block still removes the staging directory.
            taskLog.Error(ex, $"Exception during export archive file creation");
            throw;
        }
        finally
        {
            fileSystem.DeleteDirectory(rootStagingDirectory, DeletionOptions.TryThreeTimes);
        }
    }

    async Task SaveArtifact(string name, string filePath, string correlationId, CancellationToken cancellationToken)
    {
        await artifactSaver.SaveExportZip(name, filePath, correlationId, cancellationToken);
    }

    string AddDocumentToZip(ExportSerializer exportSerializer, ITaskLog logWithContext, ExportDocument document, ZipArchive zipArchive, string filename)
    {
        var content = exportSerializer.SerializeDocument(document);
        return AddTextToZip(logWithContext, zipArchive, filename, content);
    }

    /// <summary>
    /// The hash is taken over the string content itself. Flush pushes the writer's buffered text
    /// into the entry before the entry stream is disposed.
    /// </summary>
    string AddTextToZip(ITaskLog logWithContext, ZipArchive zipArchive, string filename, string content)
    {
        logWithContext.Verbose($"Adding zip entry: {filename}");

        var hash = HashCalculator.Hash(content);
        using (var entryStream = zipArchive.CreateEntry(filename, CompressionLevel.Fastest).Open())
        {
            var streamWriter = new StreamWriter(entryStream);
            streamWriter.Write(content);
            streamWriter.Flush();
        }

        return hash;
    }
}
