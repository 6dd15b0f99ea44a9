/*
 * Imports and exports projects together with the documents they depend on, handing each dependent
 * kind to another document source: project groups, channels, variables, lifecycles, library
 * variable sets, tag sets, runbooks, releases, tenants and Git credentials. Export takes only the
 * projects newly processed in this run, exports their project groups in one call, then exports
 * each project's dependents inside its own log context and breadcrumb. Import first checks the
 * license limit, then runs in two phases. Phase one matches each project to an existing one by
 * slug or name, or creates it after importing its direct references. Phase two imports the
 * documents that need the created project's id, but only for newly created projects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Octopus.Core.Features.Licensing;
using Octopus.Core.Model.GitCredentials;
using Octopus.Core.Model.GitCredentials.PlatformHub;
using Octopus.Core.Model.GitCredentials.Spaces;
using Octopus.Core.Model.Lifecycles;
using Octopus.Core.Model.Projects;
using Octopus.Core.Model.ProjectTags;
using Octopus.Core.Model.Variables;
using Octopus.Core.Persistence.Git;
using Octopus.CoreUtilities.Extensions;
using Octopus.Server.Extensibility.HostServices.Diagnostics;
using Octopus.Server.MessageContracts;
using Octopus.Server.MessageContracts.Features.GitCredentials;
using Octopus.Server.MessageContracts.Features.Projects;
using Octopus.Server.MessageContracts.Features.Projects.Runbooks;
using Octopus.Shared.Util;
using ReferenceGitRepositoryAccessCredential = Octopus.Core.Model.GitCredentials.ReferenceGitRepositoryAccessCredential;

namespace Octopus.ImportExport.DocumentSources
{
    /// <summary>
    /// Works as the root source for projects and drives the other sources. Which dependents are
    /// handled depends on the project's persistence settings, in the same way on export and import.
    /// </summary>
    internal class ProjectDocumentSource : RootDocumentSource<Project, string>
    {
        readonly ProjectGroupDocumentSource projectGroupDocumentSource;
        readonly ProjectVariableSetsDocumentSource projectVariableSetsDocumentSource;
        readonly LibraryVariableSetDocumentSource libraryVariableSetDocumentSource;
        readonly ProjectDeploymentProcessDocumentSource deploymentProcessDocumentSource;
        readonly ChannelDocumentSource channelDocumentSource;
        readonly DeploymentSettingsDocumentSource deploymentSettingsDocumentSource;
        readonly LifecycleDocumentSource lifecycleDocumentSource;
        readonly TenantDocumentSource tenantDocumentSource;
        readonly ProjectReleaseDocumentSource projectReleaseDocumentSource;
        readonly RunbookDocumentSource runbookDocumentSource;
        readonly CertificateDocumentSource certificateDocumentSource;
        readonly SpaceGitCredentialsDocumentSource spaceGitCredentialsDocumentSource;
        readonly TagSetDocumentSource tagSetDocumentSource;
        /// <summary>
        /// Used only by ValidateLicensedProjects to enforce the project limit before anything is
        /// imported.
        /// </summary>
        readonly ILicenseChecker licenseChecker;

        public ProjectDocumentSource(
            ProjectGroupDocumentSource projectGroupDocumentSource,
            ProjectVariableSetsDocumentSource projectVariableSetsDocumentSource,
            LibraryVariableSetDocumentSource libraryVariableSetDocumentSource,
            ProjectDeploymentProcessDocumentSource deploymentProcessDocumentSource,
            ChannelDocumentSource channelDocumentSource,
            DeploymentSettingsDocumentSource deploymentSettingsDocumentSource,
            LifecycleDocumentSource lifecycleDocumentSource,
            TenantDocumentSource tenantDocumentSource,
            RunbookDocumentSource runbookDocumentSource,
            ProjectReleaseDocumentSource projectReleaseDocumentSource,
            CertificateDocumentSource certificateDocumentSource,
            SpaceGitCredentialsDocumentSource spaceGitCredentialsDocumentSource,
            TagSetDocumentSource tagSetDocumentSource,
            ILicenseChecker licenseChecker
        )
        {
            this.projectGroupDocumentSource = projectGroupDocumentSource;
            this.projectVariableSetsDocumentSource = projectVariableSetsDocumentSource;
            this.libraryVariableSetDocumentSource = libraryVariableSetDocumentSource;
            this.deploymentProcessDocumentSource = deploymentProcessDocumentSource;
            this.channelDocumentSource = channelDocumentSource;
            this.deploymentSettingsDocumentSource = deploymentSettingsDocumentSource;
            this.lifecycleDocumentSource = lifecycleDocumentSource;
            this.tenantDocumentSource = tenantDocumentSource;
            this.projectReleaseDocumentSource = projectReleaseDocumentSource;
            this.runbookDocumentSource = runbookDocumentSource;
            this.certificateDocumentSource = certificateDocumentSource;
            this.spaceGitCredentialsDocumentSource = spaceGitCredentialsDocumentSource;
            this.tagSetDocumentSource = tagSetDocumentSource;
            this.licenseChecker = licenseChecker;
        }

        /// <summary>
        /// Only projects in NewlyProcessed continue past processing, so a project already handled
        /// earlier in this export context does not have its dependents exported again. The callback
        /// only ensures that the project has a log heading.
        /// </summary>
        public override void ProcessDocumentsForExport(ExportContext context, string[] ids)
        {
            // One root breadcrumb is shared across all exported projects, and each project gets a
            // child breadcrumb beneath it.
            var breadcrumb = new RootImportExportBreadcrumb();
            var exportedProjects = context.DocumentProcessor.Process<Project, string>(ids, project =>
            {
                context.EnsureProjectHeading(project.Id.ToProjectId(), $"'{project.Name}'");
            })
            .NewlyProcessed
            .Select(p => p.Document)
            .ToArray();
            // Project groups are exported in one batch for all newly exported projects, before the
            // per-project loop.
            projectGroupDocumentSource.ProcessDocumentsForExport(context, exportedProjects);

            foreach (var project in exportedProjects)
            {
                context.WithinProjectLogContext(project.Id.ToProjectId(), taskLog =>
                {
                    breadcrumb.WithinChildBreadcrumb<Project>(project.Name, projectBreadcrumb =>
                    {
                        channelDocumentSource.ProcessDocumentsForExport(context, project, projectBreadcrumb);

                        // Deployment settings and the deployment process are exported only for
                        // database-persisted projects; any other persistence kind skips them.
                        if (project.PersistenceSettings is DatabasePersistenceSettings)
                        {
                            deploymentSettingsDocumentSource.ProcessDocumentsForExport(context, project, taskLog);
                            deploymentProcessDocumentSource.ProcessDocumentsForExport(context, project, taskLog, projectBreadcrumb);
                        }

                        projectVariableSetsDocumentSource.ProcessDocumentsForExport(context, project, taskLog, projectBreadcrumb);
                        lifecycleDocumentSource.ProcessDocumentsForExport(context, [project.LifecycleId], projectBreadcrumb);
                        // Distinct drops repeated library variable set ids, so a set listed twice
                        // is passed only once.
                        libraryVariableSetDocumentSource.ProcessDocumentsForExport(context, project.IncludedLibraryVariableSetIds.Distinct().ToArray(), projectBreadcrumb);
                        // Tag sets are found from the project's tag ids, not from a breadcrumb.
                        tagSetDocumentSource.ProcessDocumentsToExportByTagIds(context, project.GetTagIds());

                        // Runbooks are exported when the project is database-persisted, or when it
                        // is Git-persisted and ConversionState says its runbooks are not in Git.
                        // In every other case they are skipped.
                        if (project.PersistenceSettings is DatabasePersistenceSettings or GitPersistenceSettings { ConversionState.RunbooksAreInGit: false })
                        {
                            runbookDocumentSource.ProcessDocumentsForExport(context, project, projectBreadcrumb);
                        }

                        projectReleaseDocumentSource.ProcessEntityDocumentsForExport(context, project, projectBreadcrumb);
                        // Tenants receive the root breadcrumb rather than the project's child
                        // breadcrumb, along with the certificate source.
                        tenantDocumentSource.ProcessDocumentsToExportByProjects(context, project, breadcrumb, certificateDocumentSource);
                        ExportGitCredentialIfRequired(context, project.PersistenceSettings);
                    },
                    taskLog,
                    LoggingBlockOwnership.HasOwnBlock);
                });
            }
        }

        /// <summary>
        /// Imports every project in the provider in two phases and returns only the projects that
        /// were newly created. Matched existing projects get a mapping but are left out of the
        /// result and of phase two.
        /// </summary>
        public override (Project, ImportedDocumentMapping<Project, string>)[] ImportDocuments(ImportContext context)
        {
            // The license check runs before any document is processed, so an import that exceeds
            // the limit throws before anything is created.
            ValidateLicensedProjects(context);

            var breadcrumb = new RootImportExportBreadcrumb();
            var projectRunbookMaps = new List<ProjectRunbookMap>();
            var newProject = new List<(Project, ImportedDocumentMapping<Project, string>)>();
            // Phase one is this callback. It collects the new projects and their runbook maps and
            // returns the mapping that DocumentProcessor records for each imported project.
            context.DocumentProcessor.Process(() => context.DocumentProvider.GetAll<Project, string>(), importedProject =>
            {
                var (project, mapping, isNewProject, projectRunbookMap) = ImportProjectAndDirectReferences(context, importedProject, breadcrumb);
                if (isNewProject)
                {
                    newProject.Add((project, mapping));
                }

                if (projectRunbookMap != null)
                {
                    projectRunbookMaps.Add(projectRunbookMap);
                }

                return mapping;
            });

            // Phase two starts only after every project has gone through phase one. The full list
            // of runbook maps is passed in, and each project looks up its own entry by original
            // id.
            foreach (var x in newProject)
            {
                ImportDocumentThatDirectlyDependOnProject(context, x.Item2, x.Item1, projectRunbookMaps, breadcrumb);
            }

            return newProject.ToArray();
        }

        /// <summary>
        /// Runs the same two phases as ImportDocuments for a single project id. It returns that
        /// id's mapping, which points at the existing project when one matched by slug or name.
        /// </summary>
        public ImportedDocumentMapping<Project, string> ImportDocument(ImportContext context, ProjectId projectId)
        {
            ValidateLicensedProjects(context);

            var newProject = new List<(Project, ImportedDocumentMapping<Project, string>)>();
            var projectRunbookMaps = new List<ProjectRunbookMap>();
            var breadcrumb = new RootImportExportBreadcrumb();
            // Unlike ImportDocuments, this processes a fixed one-element id list instead of every
            // project in the provider.
            var result = context.DocumentProcessor.Process<Project, string>([projectId.Value],
                importedProject =>
                {
                    var (project, mapping, isNewProject, projectRunbookMap) = ImportProjectAndDirectReferences(context, importedProject, breadcrumb);
                    if (isNewProject)
                    {
                        newProject.Add((project, mapping));
                    }

                    if (projectRunbookMap != null)
                    {
                        projectRunbookMaps.Add(projectRunbookMap);
                    }

                    return mapping;
                });

            foreach (var x in newProject)
            {
                ImportDocumentThatDirectlyDependOnProject(context, x.Item2, x.Item1, projectRunbookMaps, breadcrumb);
            }

            return result.GetMapping(projectId.Value);
        }

        /// <summary>
        /// Returns at once when the license has no project limit. Otherwise it counts the imported
        /// projects that have no existing project with the same slug or name. This is the same
        /// lookup that ImportProjectAndDirectReferences uses to decide whether to create a project,
        /// so the count matches the projects that would be created. For example, if 3 projects are
        /// imported and 1 matches, newProjects is 2 and CanSafelyAddProjects(2) is checked.
        /// </summary>
        void ValidateLicensedProjects(ImportContext context)
        {
            if (licenseChecker.CheckCurrentLicense().EffectiveLicenseKey.ProjectLimit.IsUnlimited)
            {
                return;
            }
            var importedProjects = context.DocumentProvider.GetAll<Project, string>();
            var newProjects = 0;
            foreach (var project in importedProjects)
            {
                if (context.QueryExecutor.GetBySlugOrName<Project>(project.Document.Slug, project.Document.Name) == null)
                {
                    newProjects++;
                }
            }

            // When the license cannot take the counted projects, a ControlledFailureException
            // stops the import. Its message uses the pluralized word "project" and the count.
            if (!licenseChecker.CanSafelyAddProjects(newProjects))
            {
                throw new Shared.ControlledFailureException(
                    $"This import will create {newProjects} new {"project".Plural(newProjects)} which will exceed the limits of your current license. To continue with the import disable existing projects, reduce the size of the import or contact sales@vendor.example to upgrade your license.");
            }
        }

        (Project Project, ImportedDocumentMapping<Project, string> Mapping, bool IsNewProject, ProjectRunbookMap ProjectRunbookMaps) ImportProjectAndDirectReferences(ImportContext context, ImportDocument<Project, string> importedProject, RootImportExportBreadcrumb rootBreadcrumb)
        {
            // If the project name is null, an empty string is used for the log heading.
            context.EnsureProjectHeading(importedProject.OriginalId.ToProjectId(), importedProject.Document.Name ?? "");

            return context.WithinProjectLogContext(importedProject.OriginalId.ToProjectId(),
                taskLog =>
                {
                    return rootBreadcrumb.WithinChildBreadcrumb(importedProject.Document, breadcrumb =>
                    {
                        // The cloned-from reference is cleared on the imported document before it
                        // can be inserted.
                        importedProject.Document.ChangeClonedFromProjectId(null);
                        // Dedupe existing by slug/name
                        var existingProject = context.QueryExecutor.GetBySlugOrName<Project>(importedProject.Document.Slug, importedProject.Document.Name);
                        // A matched project is returned unchanged, with IsNewProject false and no
                        // runbook map, so phase two and the later inserts skip it.
                        if (existingProject != null)
                        {
                            taskLog.Info($"Matched existing '{existingProject.Name}' (Id: {existingProject.Id}, Slug: {existingProject.Slug}). Will leave the existing project unchanged");
                            return (existingProject, new ImportedDocumentMapping<Project, string>(importedProject.OriginalId, existingProject), false, null);
                        }

                        // The project group, lifecycle and library variable sets are imported
                        // before the project is created, because AssignRemappedIds rewrites the
                        // project's ids to these targets.
                        var targetProjectGroup = projectGroupDocumentSource.ImportDocuments(context, new[] { importedProject.Document.ProjectGroupId }, breadcrumb)
                            .GetMapping(importedProject.Document.ProjectGroupId);

                        var lifecycle = lifecycleDocumentSource.ImportDocuments(context, [importedProject.Document.LifecycleId], breadcrumb)
                            .GetMapping(importedProject.Document.LifecycleId);

                        var libraryVariableSets = libraryVariableSetDocumentSource.ImportDocuments(
                            context,
                            importedProject.Document.IncludedLibraryVariableSetIds.ToArray(),
                            breadcrumb);

                        // This mapping is null unless the project is Git-persisted with a
                        // Reference-type credential.
                        var spaceGitCredentialMapping = ImportGitCredentialIfRequired(context, importedProject.Document.PersistenceSettings, breadcrumb);

                        // This must run before CreateProject. It clears the release creation
                        // strategy's channel on the document, because that channel is not imported
                        // yet, and keeps the original values to restore after the insert.
                        var releaseCreationStrategy = FixReleaseCreationStrategyForProjectCreate(importedProject);
                        // pass Runbook mappings to ImportDocuments so done outside transactions
                        var projectRunbookMap = new ProjectRunbookMap(importedProject, importedProject.Document.ProvisioningRunbookId, importedProject.Document.DeprovisioningRunbookId);
                        // The provisioning and deprovisioning runbooks are cleared so the project
                        // can be inserted before its runbooks exist. Their original ids are kept
                        // in projectRunbookMap and restored in ImportEphemeralEnvironmentRunbooks
                        // during phase two.
                        importedProject.Document.ChangeProvisioningRunbook(null);
                        importedProject.Document.ChangeDeprovisioningRunbook(null);

                        var newProject = CreateProject(context, importedProject, targetProjectGroup, lifecycle, libraryVariableSets, spaceGitCredentialMapping, breadcrumb, taskLog);

                        // This runs after CreateProject because the channel import needs the new
                        // project's id as its target.
                        ProcessAutomaticReleaseCreationChannel(context, importedProject, releaseCreationStrategy, newProject, breadcrumb);

                        return (newProject, new ImportedDocumentMapping<Project, string>(importedProject.OriginalId, newProject), true, projectRunbookMap);
                    },
                    taskLog,
                    LoggingBlockOwnership.HasOwnBlock);
                });
        }

        /// <summary>
        /// Phase two for one newly created project: it imports the documents that are keyed by the
        /// source project and written against the target project id.
        /// </summary>
        void ImportDocumentThatDirectlyDependOnProject(
            ImportContext context,
            ImportedDocumentMapping<Project, string> importedProject,
            Project model,
            IReadOnlyList<ProjectRunbookMap> projectRunbookMaps,
            RootImportExportBreadcrumb rootBreadcrumb)
        {
            context.WithinProjectLogContext(importedProject.OriginalId.ToProjectId(), taskLog =>
            {
                rootBreadcrumb.WithinChildBreadcrumb(model, breadcrumb =>
                {
                    var sourceProjectId = importedProject.OriginalId.ToProjectId();
                    var targetProjectId = model.Id.ToProjectId();
                    channelDocumentSource.ImportDocuments(context, sourceProjectId, targetProjectId, breadcrumb);

                    // Uses the same persistence gating as export: the deployment process and
                    // deployment settings are imported only for database-persisted projects.
                    if (model.PersistenceSettings is DatabasePersistenceSettings)
                    {
                        deploymentProcessDocumentSource.ImportDocuments(context, sourceProjectId, targetProjectId, breadcrumb);
                        deploymentSettingsDocumentSource.ImportDocuments(context, sourceProjectId, targetProjectId);
                    }

                    projectVariableSetsDocumentSource.ImportDocuments(context, sourceProjectId, targetProjectId, breadcrumb);

                    // Runbooks are imported under the same condition as on export. The ephemeral
                    // environment runbook references are restored only when runbooks are imported
                    // here.
                    if (model.PersistenceSettings is DatabasePersistenceSettings or GitPersistenceSettings { ConversionState.RunbooksAreInGit: false })
                    {
                        var runbookResult = runbookDocumentSource.ImportDocuments(context, sourceProjectId, targetProjectId, breadcrumb);
                        // The runbook map is found by the source project's original id. If none is
                        // found, the result is null, and ImportEphemeralEnvironmentRunbooks then
                        // sets no runbooks but still updates the project.
                        var projectRunbookMap = projectRunbookMaps.FirstOrDefault(p => p.ImportedProject.OriginalId == importedProject.OriginalId);
                        ImportEphemeralEnvironmentRunbooks(model, projectRunbookMap, context, runbookResult);
                    }

                    projectReleaseDocumentSource.ImportDocuments(context, sourceProjectId, targetProjectId, breadcrumb);

                    // The library variable set ids come from the provider's document for the
                    // original project id. Each is mapped to its imported target so that tenants
                    // receive target mappings.
                    var projectDocument = context.DocumentProvider.GetRequired<Project, string>(importedProject.OriginalId);
                    var lvsResult = libraryVariableSetDocumentSource.ImportDocuments(context, projectDocument.Document.IncludedLibraryVariableSetIds.ToArray(), breadcrumb);
                    var librarySetMappings = projectDocument.Document.IncludedLibraryVariableSetIds.Select(x => lvsResult.GetMapping(x));
                    tenantDocumentSource.ImportDocuments(context, sourceProjectId, targetProjectId, librarySetMappings, breadcrumb, certificateDocumentSource);
                },
                taskLog,
                LoggingBlockOwnership.HasOwnBlock);
            });
        }

        /// <summary>
        /// Exports the referenced space Git credential only for Git-persisted projects whose
        /// credential is of Reference type. Both recognised credential classes export their
        /// GitCredentialId; any other credential object exports nothing.
        /// </summary>
        void ExportGitCredentialIfRequired(ExportContext context, PersistenceSettings persistenceSettings)
        {
            if (persistenceSettings is GitPersistenceSettings { Credentials: not null } gitPersistenceSettings &&
                gitPersistenceSettings.Credentials.Type == GitRepositoryAccessCredentialType.Reference)
            {
                switch (gitPersistenceSettings.Credentials)
                {
                    case PlatformHubReferenceGitRepositoryAccessCredential pr:
                        spaceGitCredentialsDocumentSource.ProcessDocumentsForExport(context, [pr.GitCredentialId.Value]);
                        break;
                    case ReferenceGitRepositoryAccessCredential r:
                        spaceGitCredentialsDocumentSource.ProcessDocumentsForExport(context, [r.GitCredentialId.Value]);
                        break;
                }
            }
        }

        /// <summary>
        /// Maps each stored source runbook id through runbookResult to its imported target, loads
        /// that runbook and sets it on the project. A null map or null ids skip that step. Update
        /// is called in every case.
        /// </summary>
        void ImportEphemeralEnvironmentRunbooks(Project project, ProjectRunbookMap? projectRunbookMap, ImportContext context, ImportProcessingResult<Runbook, RunbookIdentifier> runbookResult)
        {
            if (projectRunbookMap?.ProvisioningRunbookId != null)
            {
                // Find the runbook mapping
                var runbookMapping = runbookResult.GetMapping(new RunbookDatabaseId(projectRunbookMap.ProvisioningRunbookId.Value));
                var runbook = context.QueryExecutor.LoadRequired<Runbook, RunbookIdentifier>(runbookMapping.TargetId);
                project.ChangeProvisioningRunbook(runbook);
            }

            if (projectRunbookMap?.DeprovisioningRunbookId != null)
            {
                var runbookMapping = runbookResult.GetMapping(new RunbookDatabaseId(projectRunbookMap.DeprovisioningRunbookId.Value));
                var runbook = context.QueryExecutor.LoadRequired<Runbook, RunbookIdentifier>(runbookMapping.TargetId);
                project.ChangeDeprovisioningRunbook(runbook);
            }

            Update(project, context.QueryExecutor);
        }

        /// <summary>
        /// Imports the referenced space Git credential and returns its mapping. It returns null
        /// when the project is not Git-persisted, has no credentials, uses a non-Reference type, or
        /// uses an unrecognised credential class.
        /// </summary>
        ImportedDocumentMapping<SpaceGitCredential, string> ImportGitCredentialIfRequired(ImportContext context, PersistenceSettings persistenceSettings, ImportExportBreadcrumb<Project> breadcrumb)
        {
            if (persistenceSettings is GitPersistenceSettings { Credentials: not null } gitPersistenceSettings &&
                gitPersistenceSettings.Credentials.Type == GitRepositoryAccessCredentialType.Reference)
            {
                return gitPersistenceSettings.Credentials switch
                {
                    PlatformHubReferenceGitRepositoryAccessCredential pr => spaceGitCredentialsDocumentSource.ImportDocuments(context, [pr.GitCredentialId.Value], breadcrumb).GetMapping(pr.GitCredentialId.Value),
                    ReferenceGitRepositoryAccessCredential r => spaceGitCredentialsDocumentSource.ImportDocuments(context, [r.GitCredentialId.Value], breadcrumb).GetMapping(r.GitCredentialId.Value),
                    _ => null
                };
            }

            return null;
        }

        /// <summary>
        /// Remaps the document's references, prepares the project for insert, and inserts it. The
        /// returned object is the same document instance that was imported, now saved.
        /// </summary>
        Project CreateProject(
            ImportContext context,
            ImportDocument<Project, string> importedProject,
            ImportedDocumentMapping<ProjectGroup, string> targetProjectGroup,
            ImportedDocumentMapping<LifecycleBase, string> lifecycle,
            ImportProcessingResult<LibraryVariableSet, string> libraryVariableSets,
            ImportedDocumentMapping<SpaceGitCredential, string> gitCredential,
            ImportExportBreadcrumb<Project> breadcrumb,
            Octopus.Diagnostics.ILog taskLog)
        {
            var newProject = AssignRemappedIds(context, importedProject, targetProjectGroup, lifecycle, libraryVariableSets, gitCredential, breadcrumb);
            newProject.RemoveLogo(); // logo needs to be imported first
            // The feature toggle signing key is initialized on the new project before Insert, so
            // the stored project includes it.
            newProject.InitializeFeatureToggleClientIdentifierSigningKey();
            Insert(newProject, context.QueryExecutor);
            taskLog.Info($"Created new '{newProject.Name}'({newProject.Id})");

            return newProject;
        }

        /// <summary>
        /// Changes importedProject.Document in place and returns that same instance. Every stored
        /// reference is rewritten from a source id to the target id of the matching import result.
        /// </summary>
        Project AssignRemappedIds(
            ImportContext context,
            ImportDocument<Project, string> importedProject,
            ImportedDocumentMapping<ProjectGroup, string> targetProjectGroup,
            ImportedDocumentMapping<LifecycleBase, string> lifecycle,
            ImportProcessingResult<LibraryVariableSet, string> libraryVariableSets,
            ImportedDocumentMapping<SpaceGitCredential, string>? gitCredential,
            ImportExportBreadcrumb<Project> breadcrumb)
        {
            var newProject = importedProject.Document;
            newProject.ChangeLifecycleId(lifecycle.TargetId);
            newProject.ChangeProjectGroupId(targetProjectGroup.TargetId);
            newProject.ChangeSpaceId(context.SpaceId);
            // Each included library variable set id is replaced by its target. For example, [A, B]
            // becomes [A', B'] in the same order; GetMapping is called once for each id.
            newProject.ChangeIncludedLibraryVariableSetIds(new ReferenceCollection(newProject.IncludedLibraryVariableSetIds.Select(x => libraryVariableSets.GetMapping(x).TargetId).ToArray()));
            // The credential is reassigned only when ImportGitCredentialIfRequired produced a
            // mapping.
            if (gitCredential != null)
            {
                ReassignRemappedGitCredentialId(newProject, gitCredential.TargetId);
            }

            // Tag imports go last because Project Tags can relate to Tag Sets of other categories,
            // which may exist outside the import scope. Regardless of how Tags are shaped or categorized,
            // Projects cannot relate to invalid Tag Sets, even if it requires creating placeholders.
            var tagIds = newProject.GetTagIds().ToArray();
            // Tag sets are imported only when the project has tags. Each source tag id is remapped
            // and then wrapped in a new ProjectTag for this project.
            if (tagIds.Length != 0)
            {
                var newTags = tagSetDocumentSource.ImportDocumentsByTagIds(context, tagIds, breadcrumb)
                    .RemapIds(tagIds)
                    .Select(tagId => new ProjectTag(newProject.Id, tagId))
                    .ToArray();
                newProject.ChangeTags(newTags);
            }

            return newProject;
        }

        /// <summary>
        /// Replaces the credential object with a new instance of the same class that points at the
        /// target credential id. The method returns without change for non-Git persistence, null
        /// credentials or non-Reference types, and any unrecognised credential class is kept as it
        /// is.
        /// </summary>
        static void ReassignRemappedGitCredentialId(Project project, string gitCredentialId)
        {
            if (project.PersistenceSettings is not GitPersistenceSettings { Credentials: not null } gitPersistenceSettings ||
                gitPersistenceSettings.Credentials.Type != GitRepositoryAccessCredentialType.Reference) return;

            gitPersistenceSettings.Credentials = gitPersistenceSettings.Credentials switch
            {
                PlatformHubReferenceGitRepositoryAccessCredential => new PlatformHubReferenceGitRepositoryAccessCredential(gitCredentialId.ToGitCredentialId()),
                ReferenceGitRepositoryAccessCredential => new ReferenceGitRepositoryAccessCredential(gitCredentialId.ToGitCredentialId()),
                _ => gitPersistenceSettings.Credentials
            };
        }

        /// <summary>
        /// Does nothing unless FixReleaseCreationStrategyForProjectCreate cleared a channel.
        /// Otherwise it imports the project's channels, maps the original ChannelId to its target,
        /// restores the strategy and the auto-create flag, and saves the project.
        /// </summary>
        void ProcessAutomaticReleaseCreationChannel(ImportContext context, ImportDocument<Project, string> importedProject, (ReleaseCreationStrategy, bool, bool) releaseCreationStrategy, Project project, ImportExportBreadcrumb<Project> breadcrumb)
        {
            var (originalReleaseCreationStrategy, autoCreateRelease, needsToAssignChannel) = releaseCreationStrategy;
            if (!needsToAssignChannel)
            {
                return; // Nothing to do here.
            }

            var channelResult = channelDocumentSource.ImportDocuments(context, importedProject.OriginalId.ToProjectId(), project.Id.ToProjectId(), breadcrumb);
            originalReleaseCreationStrategy.ChannelId = channelResult.GetMapping(originalReleaseCreationStrategy.ChannelId).TargetId;
            project.ChangeReleaseCreationStrategy(originalReleaseCreationStrategy);
            project.ChangeAutoCreateRelease(autoCreateRelease);
            Update(project, context.QueryExecutor);
        }

        /// <summary>
        /// Leaves the document untouched and returns false when there is no strategy or its
        /// ChannelId is empty. Otherwise it puts an empty strategy on the document, turns off
        /// auto-create, and returns the original strategy and flag with true. For example, a
        /// strategy with channel C and auto-create true is stored as an empty strategy with
        /// auto-create false, and is later restored with C's target id.
        /// </summary>
        static (ReleaseCreationStrategy, bool AutoCreateRelease, bool NeedsToAssignChannel) FixReleaseCreationStrategyForProjectCreate(ImportDocument<Project, string> importedProject)
        {
            var originalReleaseCreationStrategy = importedProject.Document.ReleaseCreationStrategy;
            var autoCreateRelease = importedProject.Document.AutoCreateRelease;
            if (originalReleaseCreationStrategy == null || originalReleaseCreationStrategy.ChannelId.IsNullOrEmpty())
            {
                return (originalReleaseCreationStrategy, autoCreateRelease, false);
            }

            importedProject.Document.ChangeReleaseCreationStrategy(new ReleaseCreationStrategy());
            importedProject.Document.ChangeAutoCreateRelease(false);
            // In this branch the channel was already found non-empty, so the third value is always
            // true here.
            return (originalReleaseCreationStrategy, autoCreateRelease, !originalReleaseCreationStrategy.ChannelId.IsNullOrEmpty());
        }

        /// <summary>
        /// Keeps a new project's source provisioning and deprovisioning runbook ids from phase one
        /// so that phase two can restore them after the runbooks are imported.
        /// </summary>
        record ProjectRunbookMap(
            ImportDocument<Project, string> ImportedProject,
            RunbookId ProvisioningRunbookId,
            RunbookId DeprovisioningRunbookId);
    }
}
