/*
 * Exports and imports the variable values a tenant holds for a project and for the library
 * variable sets that project includes, and carries along any certificate a value points to. On
 * export, values are queried for each owner type and passed to the document processor. Each newly
 * processed value whose template is a certificate has that certificate exported too. On import,
 * values read from the document provider are moved to the target space, tenant and owner, their
 * environment scopes are remapped, and linked certificates are imported and re-pointed before each
 * value is inserted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Octopus.Core.Model;
using Octopus.Core.Model.Environments;
using Octopus.Core.Model.Projects;
using Octopus.Core.Model.Tenants;
using Octopus.Core.Model.Variables;
using Octopus.Core.RelationalStorage;
using Octopus.CoreUtilities;
using Octopus.CoreUtilities.Extensions;
using Octopus.Server.MessageContracts.Features.DeploymentEnvironments;
using Octopus.Server.MessageContracts.Features.Tenants;
using Octopus.Variables;
using ActionTemplateParameter = Octopus.Core.Model.Projects.ActionTemplateParameter;

namespace Octopus.ImportExport.DocumentSources
{
    internal class TenantVariableDocumentSource : DocumentSourceBase<TenantVariable, string>
    {
        /// <summary>
        /// Used during import to bring in the environments a value is scoped to and to map their
        /// ids to the target ids.
        /// </summary>
        private readonly LifecycleAwareEnvironmentDocumentSource environmentDocumentSource;
        /// <summary>
        /// Built by whichever import method runs first, from every TenantVariable document in the
        /// provider, and reused as is by later calls on the same instance.
        /// </summary>
        private ILookup<TenantId, string>? variablesByTenant;

        public TenantVariableDocumentSource(LifecycleAwareEnvironmentDocumentSource environmentDocumentSource)
        {
            this.environmentDocumentSource = environmentDocumentSource;
        }

        /// <summary>
        /// Project-owned values go first, with the project id as the only owner, then values owned
        /// by each library variable set the project includes.
        /// </summary>
        public void ProcessDocumentsToExport(
            ExportContext context,
            Project project,
            TenantId tenantId,
            ImportExportBreadcrumb exportBreadcrumb,
            CertificateDocumentSource certificateDocumentSource)
        {
            ProcessDocumentsToExport(context, project, tenantId, TenantVariableSetOwnerType.Project, [project.Id], exportBreadcrumb, certificateDocumentSource);
            ProcessDocumentsToExport(context, project, tenantId, TenantVariableSetOwnerType.LibraryVariableSet, project.IncludedLibraryVariableSetIds, exportBreadcrumb, certificateDocumentSource);
        }

        void ProcessDocumentsToExport(ExportContext context,
            Project project,
            TenantId tenantId,
            TenantVariableSetOwnerType ownerType,
            IEnumerable<string> ownerIds,
            ImportExportBreadcrumb exportBreadcrumb,
            CertificateDocumentSource certificateDocumentSource)
        {
            // Only values of this tenant, this owner type and one of the given owners are read.
            // The processor's callback does nothing.
            var docs = context.DocumentProcessor.Process(() => context.QueryExecutor.Query<TenantVariable>()
                    .Where(e => e.TenantId == tenantId && e.OwnerType == ownerType && ownerIds.Contains(e.OwnerId))
                    .ToArray()
                    .Select(x => new ExportDocument<TenantVariable>(x))
                    .ToArray(),
                _ => { });

            // Templates decide which values hold a certificate reference.
            var templates = GetTemplates(context, project, ownerType);

            foreach (var tenantVariable in docs.NewlyProcessed.Select(p => p.Document).ToArray())
            {
                context.WithinLogContext<TenantVariable>(taskLog =>
                {
                    // A value with no related document has nothing else to export.
                    if (tenantVariable.RelatedDocumentId.IsNullOrEmpty())
                    {
                        return;
                    }

                    // The dictionary indexer throws if the value's template id is not among the
                    // owner's templates.
                    if (templates[tenantVariable.VariableTemplateId].IsCertificate())
                    {
                        certificateDocumentSource.ProcessDocumentsForExport(context, [tenantVariable.RelatedDocumentId], exportBreadcrumb);
                    }
                }, null);
            }
        }

        /// <summary>
        /// Keys templates by id. For a project owner these are the project's own templates. For
        /// library sets, the templates of every included set are flattened into one dictionary, and
        /// ToDictionary throws if two of them share an id.
        /// </summary>
        IDictionary<string, ActionTemplateParameter> GetTemplates(ExportContext context, Project project, TenantVariableSetOwnerType ownerType)
        {
            IDictionary<string, ActionTemplateParameter> GetLibraryVariableSetTemplates()
            {
                var ids = project.IncludedLibraryVariableSetIds;
                return context.QueryExecutor.Query<LibraryVariableSet>()
                    .Where(s => ids.Contains(s.Id))
                    .ToArray()
                    .SelectMany(s => s.Templates)
                    .ToDictionary(t => t.Id);
            }

            return ownerType switch
            {
                TenantVariableSetOwnerType.Project => project.Templates.ToDictionary(t => t.Id),
                TenantVariableSetOwnerType.LibraryVariableSet => GetLibraryVariableSetTemplates(),
                _ => throw new NotImplementedException("This should never happen.")
            };
        }

        /// <summary>
        /// Import counterpart of the export lookup. The project is read from the import documents
        /// by its imported id. Library sets are matched on OriginalId because the project's
        /// included ids are the ones from the export.
        /// </summary>
        IDictionary<string, ActionTemplateParameter> GetTemplates(ImportContext context, string importedProjectId, TenantVariableSetOwnerType ownerType)
        {
            var project = context.DocumentProvider.GetRequired<Project, string>(importedProjectId).Document;
            IDictionary<string, ActionTemplateParameter> GetLibraryVariableSetTemplates()
            {
                var ids = project.IncludedLibraryVariableSetIds;
                return context.DocumentProvider.GetAll<LibraryVariableSet, string>()
                    .Where(s => ids.Contains(s.OriginalId))
                    .SelectMany(s => s.Document.Templates)
                    .ToDictionary(t => t.Id);
            }

            return ownerType switch
            {
                TenantVariableSetOwnerType.Project => project.Templates.ToDictionary(t => t.Id),
                TenantVariableSetOwnerType.LibraryVariableSet => GetLibraryVariableSetTemplates(),
                _ => throw new NotImplementedException("This should never happen.")
            };
        }

        /// <summary>
        /// Project-owned values are not compared with values already on the target, so each
        /// matching imported document is inserted.
        /// </summary>
        public void ImportProjectVariableDocuments(ImportContext context,
            TenantId targetTenantId,
            TenantId importedTenantId,
            string targetOwnerId,
            string importedOwnerId,
            ImportExportBreadcrumb<Tenant> importBreadcrumb,
            CertificateDocumentSource certificateDocumentSource)
        {
            variablesByTenant ??= context.DocumentProvider.GetAll<TenantVariable, string>().ToLookup(t => t.Document.TenantId, t => t.OriginalId);
            // Candidates come from the imported tenant's entry in the lookup and are narrowed to
            // project-owned values of the imported project.
            var existingVariables = variablesByTenant[importedTenantId]
                .Select(t => context.DocumentProvider.GetRequired<TenantVariable, string>(t))
                .Where(t => t.Document.TenantId == importedTenantId && t.Document.OwnerType == TenantVariableSetOwnerType.Project && t.Document.OwnerId == importedOwnerId)
                .ToArray();

            // For project-owned values the owner is the project, so the imported owner id doubles
            // as the project id here.
            var templates = GetTemplates(context, importedOwnerId, TenantVariableSetOwnerType.Project);

            foreach (var tenantVariableToProcess in existingVariables)
            {
                var tenantVariable = tenantVariableToProcess.Document;
                // The document is re-targeted to the destination space, tenant and owner before
                // scopes and certificates are handled, so the inserted row belongs to the target.
                tenantVariable.ChangeSpaceId(context.SpaceId);
                tenantVariable.WithPropertyValue(t => t.TenantId, targetTenantId);
                tenantVariable.WithPropertyValue(t => t.OwnerId, targetOwnerId);

                RemapVariableScopes(context, tenantVariable, importBreadcrumb);
                ImportRelatedDocument(context, templates, tenantVariable, importBreadcrumb, certificateDocumentSource);
                Insert(tenantVariable, context.QueryExecutor);
            }
        }

        public void ImportLibraryVariableDocuments(ImportContext context,
            TenantId targetTenantId,
            TenantId importedTenantId,
            string targetOwnerId,
            string importedOwnerId,
            string importedProjectId,
            ImportExportBreadcrumb<Tenant> importBreadcrumb,
            CertificateDocumentSource certificateDocumentSource)
        {
            variablesByTenant ??= context.DocumentProvider.GetAll<TenantVariable, string>().ToLookup(t => t.Document.TenantId, t => t.OriginalId);

            // Values already stored for the target tenant and library set are read once, before
            // the loop, and serve as the set that duplicates are checked against.
            var existingVariables = context.QueryExecutor.Query<TenantVariable>()
                .Where(v => v.TenantId == targetTenantId && v.OwnerType == TenantVariableSetOwnerType.LibraryVariableSet && v.OwnerId == targetOwnerId)
                .ToArray();

            var existingVariableDocuments = variablesByTenant[importedTenantId]
                .Select(t => context.DocumentProvider.GetRequired<TenantVariable, string>(t))
                .Where(t => t.Document.TenantId == importedTenantId && t.Document.OwnerType == TenantVariableSetOwnerType.LibraryVariableSet && t.Document.OwnerId == importedOwnerId)
                .ToArray();

            // Library templates come from the sets the imported project includes, not only from
            // the imported owner.
            var templates = GetTemplates(context, importedProjectId, TenantVariableSetOwnerType.LibraryVariableSet);

            foreach (var tenantVariableToProcess in existingVariableDocuments)
            {
                var tenantVariable = tenantVariableToProcess.Document;
                tenantVariable.ChangeSpaceId(context.SpaceId);
                tenantVariable.WithPropertyValue(t => t.TenantId, targetTenantId);
                tenantVariable.WithPropertyValue(t => t.OwnerId, targetOwnerId);

                // The comparison runs after tenant, owner and scopes are re-targeted. Existing
                // values are passed as the first argument, so this asks whether every environment
                // of an existing value appears in the incoming value's scopes.
                RemapVariableScopes(context, tenantVariable, importBreadcrumb);
                if (existingVariables.Any(e => ScopeEquals(e, tenantVariable)))
                {
                    //we don't need to insert this tenant variable because it already exists
                    continue;
                }

                ImportRelatedDocument(context, templates, tenantVariable, importBreadcrumb, certificateDocumentSource);
                Insert(tenantVariable, context.QueryExecutor);
            }
        }

        /// <summary>
        /// Certificate values are re-pointed to the imported certificate's new id, and the value
        /// itself is replaced with that id, so both fields agree after import.
        /// </summary>
        void ImportRelatedDocument(ImportContext context, IDictionary<string, ActionTemplateParameter> templates, TenantVariable tenantVariable, ImportExportBreadcrumb importBreadcrumb, CertificateDocumentSource certificateDocumentSource)
        {
            if (tenantVariable.RelatedDocumentId.IsNullOrEmpty())
            {
                return;
            }

            if (templates[tenantVariable.VariableTemplateId].IsCertificate())
            {
                var result = certificateDocumentSource.ImportDocuments(context, [tenantVariable.RelatedDocumentId], importBreadcrumb);
                // Single throws unless the remap yields exactly one id for the one id given.
                tenantVariable.RelatedDocumentId = result.RemapIds([tenantVariable.RelatedDocumentId]).Single();
                tenantVariable.ChangeValue(new PropertyValue(tenantVariable.RelatedDocumentId, false));
            }
        }

        /// <summary>
        /// Imports every scoped environment, then maps each scope in order. For example, scopes
        /// [Env-1, Env-2] that map to [Env-7, Env-9] become [Env-7, Env-9].
        /// </summary>
        void RemapVariableScopes(ImportContext context, TenantVariable tenantVariable, ImportExportBreadcrumb<Tenant> importBreadcrumb)
        {
            var environmentMap = environmentDocumentSource.ImportDocuments(context, tenantVariable.VariableScopes.Select(s => s.EnvironmentId), importBreadcrumb);
            var mappedEnvironmentIds = new List<DeploymentEnvironmentId>(tenantVariable.VariableScopes.Select(s => environmentMap.GetMapping(s.EnvironmentId.Value).TargetId.ToDeploymentEnvironmentId()));
            tenantVariable.ChangeVariableScopes(mappedEnvironmentIds);
        }

        /// <summary>
        /// True when tenant, owner and template match and every environment of a is in b. With a
        /// scoped to {E1} and b to {E1, E2} it is true; with a scoped to {E1, E2} and b to {E1} it
        /// is false. If a has no scopes, All holds trivially.
        /// </summary>
        static bool ScopeEquals(TenantVariable a, TenantVariable b)
        {
            return a.TenantId == b.TenantId && a.OwnerId == b.OwnerId &&
                   a.VariableScopes.Select(vs => vs.EnvironmentId).All(aeid =>
                       b.VariableScopes.Select(vs => vs.EnvironmentId).Any(bid => aeid == bid))
                   && a.VariableTemplateId == b.VariableTemplateId;
        }
    }
}
