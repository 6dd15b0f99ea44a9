/*
 * Moves the variables that belong to a library variable set or script module. For export, it
 * records the parent's single variable set and follows the entity references inside its variables
 * through the inherited ProcessEntityDocumentsFromVariablesForExport. For import, it reads the
 * source variables through the id derived from the original owner and repoints them to the target
 * space and owner. It then either creates a variable set for the target or merges into the one
 * that already exists, using the inherited MergeVariablesForLibraryVariables.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Octopus.Core.Model.Variables;
using Octopus.Core.RelationalStorage;
using Octopus.ImportExport.DocumentSources.VariableDocumentSources;
using Octopus.Server.Extensibility.HostServices.Diagnostics;
using Octopus.Variables;

namespace Octopus.ImportExport.DocumentSources
{
    class LibraryVariablesDocumentSource : VariableSetsDocumentSource<LibraryVariables>
    {
        public LibraryVariablesDocumentSource(LifecycleAwareEnvironmentDocumentSource environmentDocumentSource,
            ChannelDocumentSource channelDocumentSource,
            TenantDocumentSource tenantDocumentSource,
            TagSetDocumentSource tagSetDocumentSource,
            RunbookDocumentSource runbookDocumentSource,
            IEnumerable<IVariableDocumentSource> variableDocumentSources,
            Lazy<ProjectDocumentSource> projectDocumentSource
            ) : base(environmentDocumentSource,
            channelDocumentSource,
            tenantDocumentSource,
            tagSetDocumentSource,
            variableDocumentSources,
            runbookDocumentSource,
            projectDocumentSource)
        {
        }

        public void ProcessDocumentsForExport(ExportContext context,
            LibraryVariableSet parent,
            ImportExportBreadcrumb exportBreadcrumb)
        {
            // Only one variable set is requested, the one named by the parent's VariableSetId. If
            // it was already processed, NewlyProcessed is empty and its references are not walked
            // again.
            var documents = context.DocumentProcessor.Process<LibraryVariables, VariableSetIdentifier>(new VariableSetIdentifier[] { new VariableSetDatabaseId(parent.VariableSetId) }, lv =>
            {
                // Empty
            }).NewlyProcessed;

            foreach (var document in documents)
            {
                ProcessEntityDocumentsFromVariablesForExport(context, document.Document, exportBreadcrumb);
            }
        }

        public void ImportDocuments(ImportContext context,
            string? originalParentLibraryVariableSetId,
            LibraryVariableSet targetParent,
            ITaskLog taskLog,
            ImportExportBreadcrumb importBreadcrumb)
        {
            // Bring through the target variables in their current state
            var targetVariableSetResult = context.DocumentProvider.GetRequired<LibraryVariables, VariableSetIdentifier>(VariableSetDatabaseId.DeriveFromOwnerId(originalParentLibraryVariableSetId)).Document;

            // Update the incoming IDs to the new Ids and spaces
            targetVariableSetResult.ChangeSpaceId(context.SpaceId);
            targetVariableSetResult.ChangeOwnerId(targetParent.Id);

            // Does our target VariableSet already exist?
            var existingVariableSet = context.QueryExecutor.Query<LibraryVariables>().Where(v => v.Id == VariableSetDatabaseId.DeriveFromOwnerId(targetParent.Id)).FirstOrDefault();

            // The lookup above derives the id from the new owner's id, not from the original one.
            if (existingVariableSet == null)
            {
                // We do not have an existing VariableSet so create one out of the incoming one we brought through
                var mappingResult = MergeVariablesForLibraryVariables(context, ReadOnlyVariableCollection.Empty, targetVariableSetResult.Variables, taskLog, importBreadcrumb);
                // Built fresh for the target parent. Only Version and the merged variables are
                // carried over from the incoming set.
                var variableSet =
                    new LibraryVariables(targetParent.SpaceId, targetParent.Id)
                    {
                        Version = targetVariableSetResult.Version
                    };

                variableSet.ReplaceAllVariables(mappingResult.Variables);

                Insert(variableSet, context.QueryExecutor);

                var message = $"Created variable set values for '{targetParent.Name}' (added: {mappingResult.Added})";

                // Script module variable counts are logged at verbose level; library variable sets
                // log at info.
                if (targetParent.ContentType == Server.MessageContracts.Features.VariableSets.VariableSetContentType.ScriptModule)
                {
                    taskLog.Verbose(message);
                }
                else
                {
                    taskLog.Info(message);
                }

                return;
            }

            // An existing script module's variables are left exactly as stored; incoming values
            // are dropped.
            if (targetParent.ContentType == Server.MessageContracts.Features.VariableSets.VariableSetContentType.ScriptModule)
            {
                taskLog.Verbose("Skipping variable set merging for script modules");
            }
            else
            {
                // Merge the incoming variables and bring back into our existing variable set
                var mappingResult = MergeVariablesForLibraryVariables(context, existingVariableSet.Variables, targetVariableSetResult.Variables, taskLog, importBreadcrumb);
                // Nothing is written when every merged variable is counted as unmodified. Example:
                // 5 variables with Unmodified 5 writes nothing, while Unmodified 4 replaces them,
                // bumps Version and updates.
                if (mappingResult.Unmodified == mappingResult.Variables.Count)
                {
                    taskLog.Info($"Variable set values for '{targetParent.Name}' match import and have not been modified");
                }
                else
                {
                    existingVariableSet.ReplaceAllVariables(mappingResult.Variables);
                    existingVariableSet.IncrementVersion();

                    Update(existingVariableSet, context.QueryExecutor);

                    taskLog.Info($"Updated variable set values for '{targetParent.Name}' (added: {mappingResult.Added}, modified: {mappingResult.Modified}, unmodified: {mappingResult.Unmodified})");
                }
            }
        }
    }
}
