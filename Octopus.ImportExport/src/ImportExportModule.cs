/*
 * Wires the import/export feature into an Autofac container: exporter services, importer services
 * and extractors, the document sources that handle each kind of exported record, the action-level
 * sources and the variable-level sources. Load is the module's entry point and delegates each
 * group to a static helper. No lifetime is given on any registration, so Autofac's default applies
 * and each resolution gets a new instance. Several types share one service interface, so consumers
 * that take IEnumerable of that interface get every registered implementation, while a single
 * resolution gets the one registered last.
 */
using Autofac;
using FluentValidation;
using Newtonsoft.Json;
using Octopus.ImportExport.DocumentSources;
using Octopus.ImportExport.DocumentSources.ActionDocumentSources;
using Octopus.ImportExport.DocumentSources.VariableDocumentSources;
using Octopus.ImportExport.Export;
using Octopus.ImportExport.Export.Projects;
using Octopus.ImportExport.Import;

namespace Octopus.ImportExport;

public class ImportExportModule : Module
{
    /// <summary>
    /// Autofac calls this once when the module is added to a container builder. The helpers only
    /// add registrations and do not depend on each other's results, so their order does not matter
    /// for resolution.
    /// </summary>
    protected override void Load(ContainerBuilder builder)
    {
        builder.RegisterType<ExportDocumentIdWriter>().As<IExportDocumentIdWriter>();

        RegisterExporter(builder);
        RegisterImporter(builder);
        RegisterDocumentSources(builder);
        RegisterActionDocumentSources(builder);
        RegisterVariableDocumentSources(builder);
    }

    static void RegisterExporter(ContainerBuilder builder)
    {
        builder.RegisterType<ExportManifestProvider>()
               .As<IExportManifestProvider>();

        builder.RegisterType<ExportManifestDbSchemaProvider>()
               .As<IExportManifestDbSchemaProvider>();

        builder.RegisterType<Exporter>()
               .As<IExporter>();

        // Any component that needs an IDependencyScanner receives the project dependency spider
        // registered here.
        builder.RegisterType<ProjectDependencySpider>()
               .As<IDependencyScanner>();

        builder.RegisterType<ExportFileWriter>()
               .As<IExportFileWriter>();

        builder.RegisterType<ExportPackageReferenceWriter>()
               .As<IExportPackageReferenceWriter>();

        builder.RegisterType<ExportArtifactSaver>()
               .As<IExportArtifactSaver>();
    }

    static void RegisterImporter(ContainerBuilder builder)
    {
        // The extractors and reader helpers below are registered AsSelf only, so they can be
        // resolved solely by their concrete type and never through an interface.
        builder.RegisterType<Importer>()
               .As<IImporter>();

        builder.RegisterType<TaskArtifactExportSetExtractor>()
               .AsSelf();

        builder.RegisterType<UploadedFileExportSetExtractor>()
               .AsSelf();

        // The factory and the two extractor types registered AsSelf above sit in the same
        // container, so the factory can have the concrete extractors injected.
        builder.RegisterType<ExportExtractorFactory>()
               .As<IExportExtractorFactory>();

        builder.RegisterType<ManifestReaderWriter>()
               .AsSelf();

        builder.RegisterType<ManifestReaderWriterFactory>()
               .AsSelf();

        builder.RegisterType<ExportPackageVersionReader>()
               .AsSelf();

        builder.RegisterType<ZipEntryReader>()
               .AsSelf();

        builder.RegisterType<ImportDocumentProvider>()
               .AsSelf();

        builder.RegisterType<UploadedFilePathProvider>()
               .AsSelf();
    }

    static void RegisterDocumentSources(ContainerBuilder builder)
    {
        builder.RegisterType<ProjectGroupDocumentSource>()
               .AsSelf();

        // Registered both under IRootDocumentSource and as its concrete type, so it can be reached
        // either way.
        builder.RegisterType<ProjectDocumentSource>()
               .As<IRootDocumentSource>()
               .AsSelf();

        builder.RegisterType<ChannelDocumentSource>()
               .AsSelf();

        builder.RegisterType<DeploymentSettingsDocumentSource>()
               .AsSelf();

        builder.RegisterType<ProjectVariableSetsDocumentSource>()
               .AsSelf();

        builder.RegisterType<LibraryVariableSetDocumentSource>()
               .AsSelf();

        builder.RegisterType<LibraryVariablesDocumentSource>()
               .AsSelf();

        builder.RegisterType<ProjectDeploymentProcessDocumentSource>()
               .AsSelf();

        builder.RegisterType<ProjectRunbookProcessDocumentSource>()
               .AsSelf();

        builder.RegisterType<RunbookDocumentSource>()
               .AsSelf();

        // AsImplementedInterfaces exposes every interface the type implements, so adding an
        // interface to one of these classes makes it resolvable through that interface with no
        // change here.
        builder.RegisterType<LifecycleDocumentSource>()
               .AsSelf()
               .AsImplementedInterfaces();

        builder.RegisterType<EnvironmentDocumentSource>()
               .AsSelf()
               .AsImplementedInterfaces();

        builder.RegisterType<FeedDocumentSource>()
               .AsSelf()
               .AsImplementedInterfaces();

        builder.RegisterType<TeamDocumentSource>()
               .AsSelf()
               .AsImplementedInterfaces();

        builder.RegisterType<TenantDocumentSource>()
               .AsSelf();

        builder.RegisterType<TagSetDocumentSource>()
               .AsSelf();

        builder.RegisterType<TenantVariableDocumentSource>()
               .AsSelf();

        builder.RegisterType<CommunityActionTemplateDocumentSource>()
               .AsSelf()
               .AsImplementedInterfaces();

        builder.RegisterType<ProjectReleaseDocumentSource>()
               .AsSelf();

        builder.RegisterType<DeploymentDocumentSource>()
               .AsSelf();

        builder.RegisterType<ServerTaskDocumentSource>()
               .AsSelf();

        builder.RegisterType<ProjectDeploymentProcessSnapshotDocumentSource>()
               .AsSelf();

        builder.RegisterType<ProjectVariableSetsSnapshotDocumentSource>()
               .AsSelf();

        builder.RegisterType<LibraryVariableSetsSnapshotDocumentSource>()
               .AsSelf();

        builder.RegisterType<ProjectReleasePackageDocumentSource>()
               .AsSelf();

        builder.RegisterType<CertificateDocumentSource>()
               .AsSelf()
               .AsImplementedInterfaces();

        builder.RegisterType<WorkerPoolDocumentSource>()
               .AsSelf()
               .AsImplementedInterfaces();

        builder.RegisterType<SpaceAccountDocumentSource>()
               .AsSelf()
               .AsImplementedInterfaces();

        builder.RegisterType<SpaceGitCredentialsDocumentSource>()
               .AsSelf()
               .AsImplementedInterfaces();

        builder.RegisterType<LifecycleAwareEnvironmentDocumentSource>()
               .AsSelf()
               .AsImplementedInterfaces();
    }

    static void RegisterActionDocumentSources(ContainerBuilder builder)
    {
        builder.RegisterType<ActionDocumentSource>()
               .AsSelf();

        // Each ISpecificActionTypeDocumentSource registration adds to one collection; resolving
        // IEnumerable<ISpecificActionTypeDocumentSource> yields this type, the email source and
        // the deploy-release-step source.
        builder.RegisterType<ManualInterventionActionTypeDocumentSource>()
               .As<ISpecificActionTypeDocumentSource>();

        builder.RegisterType<EmailActionTypeDocumentSource>()
               .As<ISpecificActionTypeDocumentSource>();

        builder.RegisterType<ActionTemplateDocumentSource>()
               .AsSelf();

        // IActionDocumentSource has eight registrations in this helper; a consumer taking the
        // collection receives all of them, while a single IActionDocumentSource resolution yields
        // the last one registered.
        builder.RegisterType<ActionBasedOnTemplateDocumentSource>()
               .As<IActionDocumentSource>();

        builder.RegisterType<EnvironmentActionDocumentSource>()
               .As<IActionDocumentSource>();

        builder.RegisterType<ActionContainerFeedActionDocumentSource>()
               .As<IActionDocumentSource>();

        builder.RegisterType<ChannelActionDocumentSource>()
               .As<IActionDocumentSource>();

        builder.RegisterType<TenantTagsActionDocumentSource>()
               .As<IActionDocumentSource>();

        // One registration exposed as two services; because the lifetime is
        // instance-per-dependency, the IActionDocumentSource and IActionTemplateDocumentSource
        // resolutions each get a separate object.
        builder.RegisterType<PackageActionDocumentSource>()
               .As<IActionDocumentSource>()
               .As<IActionTemplateDocumentSource>();

        builder.RegisterType<DeployReleaseStepActionDocumentSource>()
               .As<ISpecificActionTypeDocumentSource>();

        builder.RegisterType<WorkerPoolActionsDocumentSource>()
               .As<IActionDocumentSource>();
            
        builder.RegisterType<AzureAccountActionDocumentSource>()
               .As<IActionDocumentSource>()
               .As<IActionTemplateDocumentSource>();

        builder.RegisterType<SpaceGitCredentialsActionDocumentSource>()
               .As<IActionDocumentSource>()
               .As<IActionTemplateDocumentSource>();
    }

    static void RegisterVariableDocumentSources(ContainerBuilder builder)
    {
        // The three variable sources form the IVariableDocumentSource collection; a new variable
        // kind needs a registration here to be included.
        builder.RegisterType<AccountVariableDocumentSource>()
               .As<IVariableDocumentSource>();

        builder.RegisterType<CertificateVariableDocumentSource>()
               .As<IVariableDocumentSource>();

        builder.RegisterType<WorkerPoolVariableDocumentSource>()
               .As<IVariableDocumentSource>();
    }
}
