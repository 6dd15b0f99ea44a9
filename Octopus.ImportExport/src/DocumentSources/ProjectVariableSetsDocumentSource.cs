/*
 * Exports and imports the variable set owned by a project, with the variable set base class doing
 * the variable-level work. Export derives the set's id from the project id and sends it through
 * the document processor. For each newly processed set, it asks the base class to export the
 * entities its variables refer to, under an unnamed child breadcrumb. Import loads the set
 * exported for the source project and merges its variables against an empty collection. It then
 * stores them in a newly created set for the target project, which must not already have one.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Octopus.Core.Extensions;
using Octopus.Core.Model;
using Octopus.Core.Model.Projects;
using Octopus.Core.Model.Variables;
using Octopus.Server.Extensibility.HostServices.Diagnostics;
using Octopus.Server.MessageContracts.Features.Projects;
using Octopus.Variables;

using Octopus.Server.MessageContracts.Features.Tenants;
using Octopus.Shared.Util;
using Halibut;
using Octopus.Core;

namespace Octopus.ImportExport.DocumentSources
{
    class ProjectVariableSetsDocumentSource : VariableSetsDocumentSource<ProjectVariables>
    {
        /// <summary>
        /// All dependencies are forwarded to the base class; the project source arrives as Lazy, so
        /// it is only resolved when first used.
        /// </summary>
        public ProjectVariableSetsDocumentSource(LifecycleAwareEnvironmentDocumentSource environmentDocumentSource, ChannelDocumentSource channelDocumentSource, TenantDocumentSource tenantDocumentSource, TagSetDocumentSource tagSetDocumentSource, 
            RunbookDocumentSource runbookDocumentSource, IEnumerable<VariableDocumentSources.IVariableDocumentSource> variableTypeDocumentSources, Lazy<ProjectDocumentSource> projectDocumentSource) 
            : base(environmentDocumentSource, channelDocumentSource, tenantDocumentSource, tagSetDocumentSource, variableTypeDocumentSources, runbookDocumentSource, projectDocumentSource)
        {
        }

        public void ProcessDocumentsForExport(ExportContext context, Project project, ITaskLog taskLog, ImportExportBreadcrumb<Project> exportBreadcrumb)
        {
            var documentProcessor = context.DocumentProcessor;
            // The id is derived from the project id rather than looked up, so each project maps to
            // exactly one set id.
            var ids = new VariableSetIdentifier[] { VariableSetDatabaseId.DeriveFromProjectId(project.Id.ToProjectId()) };
            // The processor callback is empty; logging for sets in NewlyProcessed happens inside
            // the loop instead.
            foreach (var document in documentProcessor.Process<ProjectVariables, VariableSetIdentifier>(ids, pv => { }).NewlyProcessed)
            {
                // Setting breadcrumbPath here to an empty breadcrumb because we don't want the prefix "ProjectVariables:Projects-X" to be added to task logs in the UI
                exportBreadcrumb.WithinChildBreadcrumb<ProjectVariables>("", variablesBreadcrumb =>
                {
                    taskLog.Info($"Processing project variables");
                    ProcessEntityDocumentsFromVariablesForExport(context, document.Document, variablesBreadcrumb);
                    taskLog.Info($"Exported project variables");
                }, taskLog);
            }
        }

        public void ImportDocuments(ImportContext context, ProjectId importedProjectId, ProjectId targetProjectId, ImportExportBreadcrumb<Project> importBreadcrumb)
        {
            // The key is derived from the source project's id, the same derivation used on export.
            var newVariables = context.DocumentProvider.GetRequired<ProjectVariables, VariableSetIdentifier>(VariableSetDatabaseId.DeriveFromProjectId(importedProjectId)).Document;

            // Space and owner are moved to the target here, but only this document's Variables
            // reach the set inserted below.
            newVariables.ChangeSpaceId(context.SpaceId);
            newVariables.ChangeOwnerId(targetProjectId.Value);

            context.WithinProjectLogContext(importedProjectId, taskLog =>
            {
                // Existence is checked under the id derived from the target project.
                var exists = context.QueryExecutor.Query<ProjectVariables>().FirstOrDefault(v => v.Id == VariableSetDatabaseId.DeriveFromProjectId(targetProjectId)) != null;
                if (!exists)
                {
                    // Merging against ReadOnlyVariableCollection.Empty treats the target as having
                    // no variables yet; the result supplies both the stored variables and the
                    // Added count logged below.
                    var variableMappingResult = MergeVariablesForProjectVariables(context, ReadOnlyVariableCollection.Empty, newVariables.Variables, importedProjectId, targetProjectId, taskLog, importBreadcrumb);

                    // A fresh set is created for the target instead of inserting the imported
                    // document itself.
                    var newProjectVariables = ProjectVariables.CreateForDatabase(context.SpaceId, targetProjectId, null);
                    newProjectVariables.ReplaceAllVariables(variableMappingResult.Variables);
                    // The version is raised once, after the variables are replaced and before the
                    // insert.
                    newProjectVariables.IncrementVersion();
                    Insert(newProjectVariables, context.QueryExecutor);
                    taskLog.Info($"Created variable set values (added: {variableMappingResult.Added})");
                }
                else
                {
                    // A set already present for the target project stops the import instead of
                    // being overwritten.
                    throw new Exception("The variable set shouldn't exist for a new project at this point: " + targetProjectId.Value);
                }
            });
        }
    }
}
