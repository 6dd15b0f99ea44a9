/*
 * Writes the export's package references to a separate JSON file grouped by package id, saves it
 * as an artifact, and logs a message that points the user to it. An empty list writes nothing and
 * logs nothing.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Octopus.Core.RelationalStorage;
using Octopus.Core.Security.MasterKey;
using Octopus.Data.Model;
using Octopus.ImportExport.DocumentSources;
using Octopus.Server.Extensibility.HostServices.Diagnostics;
using Octopus.Shared.Contracts;
using Octopus.Shared.Links;
using Octopus.Shared.Util;

namespace Octopus.ImportExport.Export;

class ExportPackageReferenceWriter : IExportPackageReferenceWriter
{
    readonly IExportArtifactSaver artifactSaver;
    readonly IRelationalStorageSerializationConvertersRegistry convertersRegistry;

    public ExportPackageReferenceWriter(
        IExportArtifactSaver artifactSaver,
        IRelationalStorageSerializationConvertersRegistry convertersRegistry)
    {
        this.artifactSaver = artifactSaver;
        this.convertersRegistry = convertersRegistry;
    }

    public async Task WritePackageReferences(
        IReadOnlyList<ExportPackageReference> packageReferences,
        SensitiveString password,
        string dateStamp,
        ITaskLog taskLog,
        CancellationToken cancellationToken)
    {
        // No references means no file and no task log message.
        if (!packageReferences.Any())
            return;

        // We don't want to save the references exactly as the list of retained references are written out as one can package references to more than one version of the same package
        var serializer = JsonSettings.CreateDocumentSerializer(
            StoredMasterKeyEncryption.FromPassword(password.Value, true), convertersRegistry);

        var filename = $"Octopus-Package-List-{dateStamp}.json";
        // For example, (A, 1.0), (A, 2.0), (B, 1.0) becomes (A, [1.0, 2.0]) and (B, [1.0]);
        // repeated versions are kept.
        var grouped = packageReferences.GroupBy(x => x.PackageId)
            .Select(x => (x.Key, x.Select(v => v.Version)));
        // The serializer uses master-key encryption built from the export password, the same
        // password that is passed to the export serializer.
        await artifactSaver.SavePackageReferences(filename, serializer.SerializeWithConsistentLineEndings(grouped), taskLog, cancellationToken);

        taskLog.Write(
            ExportPackageReferenceWriteMessages.PackageReferenceFile,
            $"This export contains releases that reference packages. Download the '{filename}' file attached to this task and follow the [Import Export Packages docs]({OctoLink.Create("ProjectExportImportPackages")}) to copy the packages to your destination.");
    }

}
