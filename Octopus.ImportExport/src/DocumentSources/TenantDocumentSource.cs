/*
 * Moves tenants between spaces during export and import, either by explicit tenant ids or as the
 * tenants connected to one project. Export runs tenants through the context's DocumentProcessor,
 * strips their project links and re-adds only the link to the project being exported, pulling in
 * the tag sets, environments and tenant variables they reference. Import matches tenants by name
 * in the target: a missing tenant is inserted with the target space id and remapped tags, while an
 * existing one only gains tags and project links. For project-driven work, ProcessWithRevisit
 * splits tenants into ones already handled in this run and ones seen for the first time, so a
 * tenant shared by several projects collects one connection per project.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Octopus.Core.Extensions;
using TenantProjectEnvironments = System.Collections.Generic.KeyValuePair<Octopus.Server.MessageContracts.Features.Projects.ProjectId, System.Collections.Generic.List<Octopus.Server.MessageContracts.Features.DeploymentEnvironments.DeploymentEnvironmentId>>;
using Octopus.Core.Model.Projects;
using Octopus.Core.Model.Tenants;
using Octopus.Core.RelationalStorage;
using Octopus.Server.MessageContracts.Features.DeploymentEnvironments;
using Octopus.Server.MessageContracts.Features.Projects;
using Octopus.Server.MessageContracts.Features.Tenants;

namespace Octopus.ImportExport.DocumentSources;

class TenantDocumentSource : DocumentSourceBase<Tenant, string>
{
    /// <summary>
    /// Collaborators for related documents: environments follow each project connection, tag sets
    /// follow tenant tags, and tenant variables are handled per tenant and project.
    /// </summary>
    readonly EnvironmentDocumentSource environmentDocumentSource;
    readonly TagSetDocumentSource tagSetDocumentSource;
    readonly TenantVariableDocumentSource tenantVariableDocumentSource;

    public TenantDocumentSource(EnvironmentDocumentSource environmentDocumentSource,
        TagSetDocumentSource tagSetDocumentSource,
        TenantVariableDocumentSource tenantVariableDocumentSource)
    {
        this.environmentDocumentSource = environmentDocumentSource;
        this.tagSetDocumentSource = tagSetDocumentSource;
        this.tenantVariableDocumentSource = tenantVariableDocumentSource;
    }

    /// <summary>
    /// Exports the given tenants with their project links removed. Only tenants the processor
    /// reports as NewlyProcessed have their links stripped and their tags exported, so a tenant
    /// already exported earlier in the run is not walked twice.
    /// </summary>
    public void ProcessDocumentsToExportByTenantIds(ExportContext context, TenantId[] tenantIds, ImportExportBreadcrumb exportBreadcrumb)
    {
        var tenants = context.DocumentProcessor.Process<Tenant>(tenantIds.Select(x => x.Value).ToArray(),
            tenant => context.WithinLogContext<Tenant>($"Exported '{tenant.Name}'")).NewlyProcessed;

        context.WithinLogContext<Tenant>(taskLog =>
        {
            foreach (var tenant in tenants)
            {
                // Links are cleared here; when the same tenant is reached through a project,
                // ProcessDocumentsToExportByProjects adds back one link per exported project.
                tenant.Document.DisconnectAllProjects();
                exportBreadcrumb.WithinChildBreadcrumb<Tenant>(tenant.Document.Name, _ =>
                    {
                        // Only exporting tags of the tenant since the tenant is being exported by tenant id.
                        tagSetDocumentSource.ProcessDocumentsToExportByTagIds(context, tenant.Document.GetTenantTags());
                    }, taskLog);
            }
        });
    }

    /// <summary>
    /// Exports every stored tenant connected to the given project, together with that project's
    /// environments and the tenant's variables for it, whether or not the tenant was already
    /// exported earlier in the run.
    /// </summary>
    public void ProcessDocumentsToExportByProjects(
        ExportContext context,
        Project project,
        RootImportExportBreadcrumb exportBreadcrumb,
        CertificateDocumentSource certificateDocumentSource)
    {
        context.WithinLogContext<Tenant>(taskLog =>
        {
            // Tenants are read untracked from storage and filtered to those with any
            // project-environment entry whose key equals this project's id.
            var tenants = context.QueryExecutor.Query<Tenant>()
                .AsNoTracking()
                .Where(t => t.ProjectEnvironments.Any(pe => pe.Key == project.Id.ToProjectId()))
                .ToArray();
            // The first handler gets tenants already exported, as pairs whose Item1 is the stored
            // tenant and Item2 the exported copy; the second gets new tenants and must return
            // their ExportDocuments.
            context.DocumentProcessor.ProcessWithRevisit(tenants, tenantsBeingRevisited =>
            {
                foreach (var tenantBeingRevisited in tenantsBeingRevisited)
                {
                    exportBreadcrumb.WithinChildBreadcrumb<Tenant>(tenantBeingRevisited.Item2.Name, breadcrumb =>
                    {
                        // The link is read from the stored tenant's ProjectEnvironments (Item1)
                        // but added to the exported copy (Item2), because the copy had all its
                        // links removed on its first visit.
                        var exportedProjectEnvironments = AddProjectConnectionToTenantBeingExported(project, tenantBeingRevisited.Item1.ProjectEnvironments, tenantBeingRevisited.Item2);
                        environmentDocumentSource.ProcessDocumentsForExport(context, exportedProjectEnvironments);

                        tenantVariableDocumentSource.ProcessDocumentsToExport(
                            context,
                            project,
                            tenantBeingRevisited.Item1.Id.ToTenantId(),
                            breadcrumb,
                            certificateDocumentSource);
                    }, taskLog);
                }
            },
            tenantsProcessingForTheFirstTime => tenantsProcessingForTheFirstTime.Select(tenant =>
            {
                exportBreadcrumb.WithinChildBreadcrumb(tenant, breadcrumb =>
                {
                    // Tags are exported only on the first visit; revisits add project links,
                    // environments and variables but not tags again.
                    tagSetDocumentSource.ProcessDocumentsToExportByTagIds(context, tenant.GetTenantTags());

                    // The list is copied before DisconnectAllProjects so the original links are
                    // still there to pick this project's environments from.
                    var projectEnvironments = tenant.ProjectEnvironments.ToList();
                    tenant.DisconnectAllProjects();
                    var exportedProjectEnvironments = AddProjectConnectionToTenantBeingExported(project, projectEnvironments, tenant);
                    environmentDocumentSource.ProcessDocumentsForExport(context, exportedProjectEnvironments);

                    tenantVariableDocumentSource.ProcessDocumentsToExport(
                        context,
                        project,
                        tenant.Id.ToTenantId(),
                        breadcrumb,
                        certificateDocumentSource);
                }, taskLog);

                // The tenant returned here has been mutated above, so the exported document holds
                // only the link to this project.
                return new ExportDocument<Tenant>(tenant);
            }).ToArray(),
            tenant => context.WithinLogContext<Tenant>($"Exported '{tenant.Name}'"));
        });
    }

    /// <summary>
    /// Connects outputTenant to the project's entry from the given list and returns that entry's
    /// environment ids, de-duplicated. Example: project P1 with entries P1:[E1,E2] and P2:[E3]
    /// connects P1 with E1 and E2 and returns [E1,E2]; if outputTenant is already connected to P1,
    /// nothing is connected and an empty array is returned, so no environments are exported again.
    /// </summary>
    static DeploymentEnvironmentId[] AddProjectConnectionToTenantBeingExported(Project project, IEnumerable<TenantProjectEnvironments> exportedProjectEnvironments, Tenant outputTenant)
    {
        return exportedProjectEnvironments.SelectMany(projectEnvironments =>
        {
            var projectId = projectEnvironments.ProjectId;
            if (project.Id.ToProjectId() != projectId || outputTenant.IsConnected(projectId)) // Prevent adding existing project connections
            {
                return Array.Empty<DeploymentEnvironmentId>();
            }

            outputTenant.ConnectProject(projectId, projectEnvironments.DeploymentEnvironmentIds);
            return projectEnvironments.DeploymentEnvironmentIds;
        })
            .Distinct()
            .ToArray();
    }

    /// <summary>
    /// Imports tenants by id, each inside its own child breadcrumb; the processor's result carries
    /// the original-to-target mappings returned by ImportTenant.
    /// </summary>
    public ImportProcessingResult<Tenant, string> ImportDocuments(ImportContext context, TenantId[] importedTenantIds, ImportExportBreadcrumb importBreadcrumb)
    {
        return context.WithinLogContext<Tenant, ImportProcessingResult<Tenant, string>>(taskLog =>
        {
            return context.DocumentProcessor.Process<Tenant, string>(importedTenantIds.Select(x => x.Value).ToArray(),
                importedTenant => importBreadcrumb.WithinChildBreadcrumb(
                    importedTenant.Document,
                    breadcrumb => ImportTenant(context, importedTenant, breadcrumb), taskLog));
        });
    }

    /// <summary>
    /// Imports one tenant without any project links, either inserting it or merging its tags into a
    /// same-named tenant in the target.
    /// </summary>
    ImportedDocumentMapping<Tenant, string> ImportTenant(ImportContext context, ImportDocument<Tenant, string> importedTenant, ImportExportBreadcrumb breadcrumb)
    {
        var importedTenantModel = importedTenant.Document;
        ClearUnwantedProperties(importedTenantModel);

        // Tag sets are imported first so tagResult can translate the exported tag ids into target
        // ids in both branches below.
        var tagResult = tagSetDocumentSource.ImportDocumentsByTagIds(
            context,
            importedTenantModel.GetTenantTags().ToArray(),
            breadcrumb
        );

        // Tenants are matched by Name only, and the first match is used; the exported tenant id
        // plays no part in matching.
        var existingTenant = context.QueryExecutor.Query<Tenant>()
            .Where(t => t.Name == importedTenantModel.Name)
            .FirstOrDefault();

        if (existingTenant is null)
        {
            context.WithinLogContext<Tenant>($"Created new '{importedTenantModel.Name}'");

            // Now remove stuff that we don't want to import in fresh

            importedTenantModel.ChangeSpaceId(context.SpaceId);
            // A new tenant starts with no project links; the project-driven ImportDocuments adds
            // them when the tenant is reached through a project.
            importedTenantModel.DisconnectAllProjects();
            importedTenantModel.ChangeTenantTags(tagResult.RemapIds(importedTenantModel.GetTenantTags()));

            Insert(importedTenantModel, context.QueryExecutor);

            return new ImportedDocumentMapping<Tenant, string>(importedTenant.OriginalId, importedTenantModel);
        }

        // An existing tenant keeps its own tags and links and only gains mapped tags it lacks.
        // Example: imported tags A and B mapping to X and Y, with the existing tenant holding Y,
        // adds only X.
        var tenantTagsToAdd = importedTenantModel.GetTenantTags()
            .Select(t => tagResult.GetMapping(t).TargetId)
            .Where(targetId => !existingTenant.GetTenantTags().Contains(targetId))
            .ToArray();

        existingTenant.AddTenantTags(tenantTagsToAdd);

        Update(existingTenant, context.QueryExecutor);

        context.WithinLogContext<Tenant>($"Updated existing tenant '{existingTenant.Name}'({existingTenant.Id})");

        // The mapping points the exported id at the existing tenant, so later lookups by original
        // id resolve to it rather than to a new copy.
        return new ImportedDocumentMapping<Tenant, string>(importedTenant.OriginalId, existingTenant);
    }

    /// <summary>
    /// Imports the packaged tenants connected to importedProjectId, links each to targetProjectId
    /// with remapped environments, and imports its project and library variables.
    /// </summary>
    public void ImportDocuments(
        ImportContext context,
        ProjectId importedProjectId,
        ProjectId targetProjectId,
        IEnumerable<ImportedDocumentMapping<Octopus.Core.Model.Variables.LibraryVariableSet, string>> libraryMappings,
        ImportExportBreadcrumb<Project> importBreadcrumb,
        CertificateDocumentSource certificateDocumentSource)
    {
        context.WithinLogContext<Tenant>(taskLog =>
        {
            // Candidates come from the import package rather than storage: every packaged tenant
            // connected to the exported project id.
            var tenantsToImportIntoThisProject = context.DocumentProvider.GetAll<Tenant, string>()
                .Where(t => t.Document.IsConnected(importedProjectId))
                .ToArray();

            context.DocumentProcessor.ProcessWithRevisit(tenantsToImportIntoThisProject,
                tenantsBeingRevisited =>
                    tenantsBeingRevisited.Select(tenantBeingRevisited =>
                    {
                        // Revisited tenants are reloaded from storage by the target id recorded
                        // when they were first imported, then given this project's link and
                        // variables.
                        var tenant = context.QueryExecutor.Load<Tenant>(tenantBeingRevisited.Item2.TargetId);
                        return importBreadcrumb.WithinChildBreadcrumb(tenant, breadcrumb =>
                        {
                            // Environments come from the packaged tenant (Item1), since the stored
                            // tenant only carries links already remapped to target ids.
                            RemapProjectEnvironments(context, importedProjectId, targetProjectId, tenantBeingRevisited.Item1.Document.ProjectEnvironments, tenant, breadcrumb);

                            // The tenant is updated before its variables are imported, so the new
                            // project link is stored first.
                            Update(tenant, context.QueryExecutor);

                            tenantVariableDocumentSource.ImportProjectVariableDocuments(
                                context,
                                tenantBeingRevisited.Item2.TargetId.ToTenantId(),
                                tenantBeingRevisited.Item1.OriginalId.ToTenantId(),
                                targetProjectId.Value,
                                importedProjectId.Value,
                                breadcrumb,
                                certificateDocumentSource);

                            // Library variables are imported once per library variable set
                            // mapping, each pairing a target set id with its original id.
                            foreach (var libraryMapping in libraryMappings)
                            {
                                tenantVariableDocumentSource.ImportLibraryVariableDocuments(
                                    context,
                                    tenantBeingRevisited.Item2.TargetId.ToTenantId(),
                                    tenantBeingRevisited.Item1.OriginalId.ToTenantId(),
                                    libraryMapping.TargetId,
                                    libraryMapping.OriginalId,
                                    importedProjectId.Value,
                                    breadcrumb,
                                    certificateDocumentSource
                                );
                            }

                            return new ImportedDocumentMapping<Tenant, string>(tenantBeingRevisited.Item1.OriginalId,
                                tenant);
                        }, taskLog);
                    }).ToArray(),
                tenantsForFirstTimeProcessing =>
                    tenantsForFirstTimeProcessing.Select(importedTenant => importBreadcrumb.WithinChildBreadcrumb(importedTenant.Document,
                            breadcrumb => ImportTenantFirstTime(context,
                                importedProjectId,
                                targetProjectId,
                                libraryMappings,
                                importedTenant,
                                breadcrumb,
                                certificateDocumentSource),
                            taskLog))
                        .ToArray()
            );
        });
    }

    /// <summary>
    /// First-visit import for the project-driven path: like ImportTenant, but it also links the
    /// tenant to targetProjectId and imports its variables, on both the create and merge branches.
    /// </summary>
    ImportedDocumentMapping<Tenant, string> ImportTenantFirstTime(ImportContext context,
        ProjectId importedProjectId,
        ProjectId targetProjectId,
        IEnumerable<ImportedDocumentMapping<Octopus.Core.Model.Variables.LibraryVariableSet, string>> libraryMappings,
        ImportDocument<Tenant, string> importedTenant,
        ImportExportBreadcrumb<Tenant> breadcrumb,
        CertificateDocumentSource certificateDocumentSource)
    {
        var importedTenantModel = importedTenant.Document;

        ClearUnwantedProperties(importedTenantModel);

        var tagResult = tagSetDocumentSource.ImportDocumentsByTagIds(
            context,
            importedTenantModel.GetTenantTags().ToArray(),
            breadcrumb
        );

        var existingTenant = context.QueryExecutor.Query<Tenant>()
            .Where(p => p.Name == importedTenantModel.Name)
            .FirstOrDefault();

        if (existingTenant is null)
        {
            context.WithinLogContext<Tenant>($"Created new '{importedTenantModel.Name}'");

            // To import into a fresh environment, reset what we can and rebuild later
            importedTenantModel.ChangeSpaceId(context.SpaceId);

            importedTenantModel.ChangeTenantTags(tagResult.RemapIds(importedTenantModel.GetTenantTags()));
            // Only this project's entry is kept before DisconnectAllProjects, so the new tenant
            // ends up with a single link, to targetProjectId.
            var projectEnvironmentsToImport = importedTenantModel.ProjectEnvironments.Where(pe => pe.ProjectId == importedProjectId)
                .ToArray();
            importedTenantModel.DisconnectAllProjects();
            RemapProjectEnvironments(context, importedProjectId, targetProjectId, projectEnvironmentsToImport, importedTenantModel, breadcrumb);

            // Variables are imported only after the tenant is inserted, keyed on
            // importedTenantModel.Id for the target and the package's OriginalId for the source.
            Insert(importedTenantModel, context.QueryExecutor);
            tenantVariableDocumentSource.ImportProjectVariableDocuments(
                context,
                importedTenantModel.Id.ToTenantId(),
                importedTenant.OriginalId.ToTenantId(),
                targetProjectId.Value,
                importedProjectId.Value,
                breadcrumb,
                certificateDocumentSource);

            foreach (var libraryMapping in libraryMappings)
            {
                tenantVariableDocumentSource.ImportLibraryVariableDocuments(
                    context,
                    importedTenantModel.Id.ToTenantId(),
                    importedTenant.OriginalId.ToTenantId(),
                    libraryMapping.TargetId,
                    libraryMapping.OriginalId,
                    importedProjectId.Value,
                    breadcrumb,
                    certificateDocumentSource
                );
            }

            return new ImportedDocumentMapping<Tenant, string>(importedTenant.OriginalId, importedTenantModel);
        }

        // Same tag merge as ImportTenant: only mapped tags the existing tenant lacks are added.
        var tenantTagsToAdd = importedTenantModel.GetTenantTags()
            .Select(t => tagResult.GetMapping(t).TargetId)
            .Where(targetId => !existingTenant.GetTenantTags().Contains(targetId));
        existingTenant.AddTenantTags(tenantTagsToAdd);

        // Unlike the new-tenant branch, the full packaged list is passed; RemapProjectEnvironments
        // picks out importedProjectId's entry itself, and the tenant's other existing links are
        // left as they are.
        RemapProjectEnvironments(context, importedProjectId, targetProjectId, importedTenant.Document.ProjectEnvironments, existingTenant, breadcrumb);

        Update(existingTenant, context.QueryExecutor);

        tenantVariableDocumentSource.ImportProjectVariableDocuments(
            context,
            existingTenant.Id.ToTenantId(),
            importedTenant.OriginalId.ToTenantId(),
            targetProjectId.Value,
            importedProjectId.Value,
            breadcrumb,
            certificateDocumentSource);

        foreach (var libraryMapping in libraryMappings)
        {
            tenantVariableDocumentSource.ImportLibraryVariableDocuments(
                context,
                existingTenant.Id.ToTenantId(),
                importedTenant.OriginalId.ToTenantId(),
                libraryMapping.TargetId,
                libraryMapping.OriginalId,
                importedProjectId.Value,
                breadcrumb,
                certificateDocumentSource
            );
        }

        context.WithinLogContext<Tenant>($"Updated existing tenant '{existingTenant.Name}'({existingTenant.Id})");

        return new ImportedDocumentMapping<Tenant, string>(importedTenant.OriginalId, existingTenant);
    }

    /// <summary>
    /// Clears the cloned-from tenant id so an imported tenant keeps no reference to a tenant id
    /// from the exporting side.
    /// </summary>
    static void ClearUnwantedProperties(Tenant importedTenantModel)
    {
        importedTenantModel.ChangeClonedFromTenantId(null);
    }

    /// <summary>
    /// Links targetTenant to targetProjectId using the target ids of the environments the imported
    /// tenant had for importedProjectId. Example: imported P1 with environments E1 and E2, mapped
    /// to E10 and E20, target P9: the tenant is connected to P9 with E10 and E20, then its P1 link
    /// is removed.
    /// </summary>
    void RemapProjectEnvironments(ImportContext context,
        ProjectId importedProjectId,
        ProjectId targetProjectId,
        IEnumerable<TenantProjectEnvironments> importedTenantProjects,
        Tenant targetTenant,
        ImportExportBreadcrumb<Tenant> importBreadcrumb)
    {
        var projectEnvironmentsToImport = importedTenantProjects.FirstOrDefault(pe => pe.ProjectId == importedProjectId);
        // FirstOrDefault over the key-value pairs yields a default pair with a null Value when the
        // project is absent, so a tenant with no entry for the project is left unchanged and no
        // environments are imported.
        if (projectEnvironmentsToImport.Value is not { } environmentsToImport) return;

        // Environments are imported first so each exported environment id can be translated to its
        // target id through mappedEnvs.
        var mappedEnvs = environmentDocumentSource.ImportDocuments(context, environmentsToImport, importBreadcrumb);

        targetTenant.ConnectProject(targetProjectId,
            environmentsToImport.Select(x => mappedEnvs.GetMapping(x.Value).TargetId.ToDeploymentEnvironmentId())
        );

        // Runs after ConnectProject and only when the imported and target project ids differ, so
        // only the source-space link is dropped.
        if (importedProjectId != targetProjectId)
            targetTenant.DisconnectProject(importedProjectId); // Disconnect the project from the imported tenant in case the project importing isn't in the same spaces it was exported from.
    }
}
