using Autofac;
using Octopus.ImportExport;
using Octopus.ImportExport.Export;
using Octopus.Server.Extensibility.Mediator;

namespace Octopus.Server.ImportExport;

/// <summary>
/// Part 005 until its ImportExportModule can come in (it registers the document sources, the
/// exporter and the importer, which are still left out of the build): the handlers of its commands
/// and requests, and the services of the archive upload, listing and preview that they take.
/// </summary>
static class ImportExportParts
{
    static readonly string[] Services =
    [
        "ManifestReaderWriter", "ManifestReaderWriterFactory", "TaskArtifactExportSetExtractor", "UploadedFileExportSetExtractor",
        "ExportPackageVersionReader", "ZipEntryReader", "UploadedFilePathProvider", "ImportDocumentProvider"
    ];

    public static void Register(ContainerBuilder builder)
    {
        var part = typeof(ExportManifest).Assembly;
        builder.RegisterAssemblyTypes(part).AsClosedTypesOf(typeof(IHandleCommand<,>)).InstancePerDependency();
        builder.RegisterAssemblyTypes(part).AsClosedTypesOf(typeof(IHandleRequest<,>)).InstancePerDependency();
        builder.RegisterAssemblyTypes(part).Where(t => Services.Contains(t.Name)).AsSelf();
        builder.RegisterAssemblyTypes(part).Where(t => t.Name == "ExportExtractorFactory").AsImplementedInterfaces();
        builder.RegisterType<ExportDocumentIdWriter>().As<IExportDocumentIdWriter>();
    }
}
