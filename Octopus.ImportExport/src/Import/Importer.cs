/*
 * Runs a project import as a server task. The import package is staged on disk and its package
 * version is checked. The manifest is read with a serializer keyed by the supplied password, then
 * checked for a marker value and against the staged files. The staged export set is upgraded to
 * the current format. Then, inside one unit of work, it is checked for step package compatibility,
 * imported into the target space, and an audit event listing the imported projects is stored. The
 * staging directory is deleted whether or not the import succeeds.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Octopus.Core.Features.ServerTasks.TaskArguments;
using Octopus.Core.Infrastructure.UnitsOfWork;
using Octopus.Core.Model.Events;
using Octopus.Core.Model.Projects;
using Octopus.Core.Persistence;
using Octopus.Core.RelationalStorage;
using Octopus.Core.Security.MasterKey;
using Octopus.Core.Spaces;
using Octopus.Core.StepPackages;
using Octopus.ImportExport.DocumentSources;
using Octopus.Server.Extensibility.HostServices.Diagnostics;
using Octopus.Shared;
using Octopus.Shared.Util;
using Octopus.Upgraders;
using Octopus.Versioning.Semver;

namespace Octopus.ImportExport.Import
{
    class Importer : IImporter
    {
        private readonly IOctopusFileSystem fileSystem;
        private readonly IExportExtractorFactory exportExtractorFactory;
        private readonly ExportSetUpgrader exportSetUpgrader;
        private readonly ManifestReaderWriterFactory manifestReaderWriterFactory;
        private readonly IExportManifestProvider manifestProvider;
        private readonly ImportDocumentProvider.Factory importDocumentProviderFactory;
        private readonly ExportPackageVersionReader exportPackageVersionReader;
        private readonly ITaskLogFactory taskLogFactory;
        private readonly IUnitOfWorkExecutor unitOfWorkExecutor;
        private readonly IStepPackageRegistry stepPackageRegistry;

        public Importer(IExportExtractorFactory exportExtractorFactory,
            IOctopusFileSystem fileSystem,
            ExportSetUpgrader exportSetUpgrader,
            ManifestReaderWriterFactory manifestReaderWriterFactory,
            IExportManifestProvider manifestProvider,
            ImportDocumentProvider.Factory importDocumentProviderFactory,
            ExportPackageVersionReader exportPackageVersionReader,
            ITaskLogFactory taskLogFactory,
            IUnitOfWorkExecutor unitOfWorkExecutor,
            IStepPackageRegistry stepPackageRegistry)
        {
            this.exportExtractorFactory = exportExtractorFactory;
            this.fileSystem = fileSystem;
            this.exportSetUpgrader = exportSetUpgrader;
            this.manifestReaderWriterFactory = manifestReaderWriterFactory;
            this.manifestProvider = manifestProvider;
            this.importDocumentProviderFactory = importDocumentProviderFactory;
            this.exportPackageVersionReader = exportPackageVersionReader;
            this.taskLogFactory = taskLogFactory;
            this.unitOfWorkExecutor = unitOfWorkExecutor;
            this.stepPackageRegistry = stepPackageRegistry;
        }

        public async Task Import(ImportTaskArguments taskArguments, ITaskLog taskLog, CancellationToken cancellationToken)
        {
            taskLog.Info("Starting import");

            // Staging comes first because the manifest validation and the ExportSet below read
            // from the staging path.
            var exportSetExtractor = exportExtractorFactory.GetExtractor(taskArguments.ImportSource, taskArguments.SpaceId);
            var stagingPath = await exportSetExtractor.Stage(taskLog, cancellationToken);

            try
            {
                // The version and the manifest are read directly from the source archive, not from
                // the staging path.
                var packageVersion = exportPackageVersionReader.LoadVersionFromZip(taskArguments.ImportSource, taskArguments.SpaceId);

                // Only versions below CurrentVersion are rejected; an equal or newer version
                // passes this check.
                if (packageVersion < ExportPackageVersions.CurrentVersion)
                    throw new BentoPackageTooOldException(packageVersion);

                // The same password-bound reader/writer is passed to the ExportSet below, so the
                // documents are read with the same key as the manifest.
                var manifestReaderWriter = manifestReaderWriterFactory.Create(taskArguments.Password);
                var manifest = manifestReaderWriter.ReadManifestFromZip(taskArguments.ImportSource, taskArguments.SpaceId);

                // The password check runs before ValidateManifest, so a wrong password fails with
                // its own message before the staged files are compared.
                ValidateManifestPassword(manifest);

                manifestProvider.ValidateManifest(stagingPath, manifest, taskLog);

                var exportSet = new ExportSet(fileSystem, stagingPath, manifestReaderWriter);
                // Upgrade scripts receive an encryption built from the same password as the
                // manifest and the documents.
                var encryption = new UpgradeScriptEncryption(StoredMasterKeyEncryption.FromPassword(taskArguments.Password.Value, true));
                var upgradeContext = new ExportSetUpgradeContext(encryption);
                // The upgrade runs before the unit of work starts, so documents are deserialized
                // only after it has been applied to the staged set.
                exportSetUpgrader.Upgrade(exportSet, upgradeContext);

                // Everything inside runs in one unit of work named "Import", using a transaction,
                // id allocator and event store resolved for it. The document provider is created
                // here so that it uses this unit's id allocator.
                await unitOfWorkExecutor.Execute<ProjectDocumentSource, IOctopusRelationalTransaction, IIdAllocator, IEventStore>(
                    async (projectDocumentSource, transaction, idAllocator, eventStore, ct) =>
                    {
                        var documentProvider = importDocumentProviderFactory(exportSet, taskArguments.Password, idAllocator);

                        // Step package compatibility is checked before any document is imported.
                        // The delegates let the validator load processes, projects and runbooks
                        // only when it needs them.
                        StepPackageImportCompatibilityValidator.Validate(
                            () => documentProvider.GetAll<DeploymentProcess, DeploymentProcessIdentifier>().Select(d => d.Document),
                            () => documentProvider.GetAll<RunbookProcess, RunbookProcessIdentifier>().Select(r => r.Document),
                            projectId => documentProvider.GetRequired<Project, string>(projectId).Document,
                            runbookId => documentProvider.GetRequired<Runbook, RunbookIdentifier>(new RunbookDatabaseId(runbookId)).Document,
                            stepPackageRegistry,
                            taskLog);

                        // Queries and the import context are limited to the target space's
                        // partition.
                        var spacePartitions = SpacePartitionsDefinition.SpecificSpace(taskArguments.SpaceId);
                        var queryExecutor = transaction.ForSpaceContext(spacePartitions);
                        var queryOptions = QueryOptions.ForSpaceContext(spacePartitions);
                        using var importContext = new ImportContext(documentProvider, taskLog, taskArguments.SpaceId, queryExecutor, taskLogFactory, queryOptions, transaction.DbContext, idAllocator);
                        var importedProjects = projectDocumentSource.ImportDocuments(importContext);

                        var auditMessage = Event.Build(EventCategory.ProjectImported, taskArguments.SpaceId)
                            .Append("Imported projects ");
                        // The flag places ", " only between names, giving for example "Imported
                        // projects A, B".
                        var first = true;
                        foreach (var (project, _) in importedProjects)
                        {
                            if (!first) auditMessage.Append(", ");
                            auditMessage.AppendReference(project.Name, project.Id);
                            first = false;
                        }

                        await eventStore.StoreAsync(auditMessage, ct);
                    }, cancellationToken, "Import");
            }
            catch (Exception ex)
            {
                // The full exception is logged at verbose level, then rethrown with its original
                // stack trace.
                taskLog.Verbose(ex);
                throw;
            }
            finally
            {
                // Runs on success and on failure, and retries the deletion up to three times.
                await fileSystem.DeleteDirectoryAsync(stagingPath, cancellationToken, DeletionOptions.TryThreeTimes);
            }

            // Because this follows the try block, it runs only when the import finished without an
            // exception.
            exportSetExtractor.Cleanup(taskLog);
            taskLog.Info("Completed import");
        }

        /// <summary>
        /// A null manifest means manifest.json could not be read from the archive root. Otherwise
        /// Hello, read through the password-keyed serializer, must equal the expected marker, and
        /// any other value, including null, is reported as a wrong password.
        /// </summary>
        static void ValidateManifestPassword(ExportManifest manifest)
        {
            if (manifest == null)
                throw new ControlledFailureException("The import file is invalid (cannot locate manifest in the root of the export file).");

            var password = manifest.Hello?.Value;
            if (password != "Cephalopod")
                throw new ControlledFailureException("The password provided was incorrect, and did not match the password used when the data was exported.");
        }

        /// <summary>
        /// Thrown when the package version is older than CurrentVersion; the message gives both
        /// versions.
        /// </summary>
        internal class BentoPackageTooOldException : Exception
        {
            public BentoPackageTooOldException(SemanticVersion exportVersion) : base($"The version of the import package ({exportVersion}) is not supported, the current version is {ExportPackageVersions.CurrentVersion}")
            {
            }
        }
    }
}
