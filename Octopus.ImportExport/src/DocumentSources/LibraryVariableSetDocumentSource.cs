/*
 * Exports and imports library variable sets and script modules, then passes each one to
 * LibraryVariablesDocumentSource for its variables. Export records each set and then exports the
 * variables of every newly processed set. Import runs in two phases: first every id is matched by
 * name to an existing set or inserted as new. Then the stored copies of the newly processed sets
 * are reloaded, and their variables are imported. When a set is matched, the two sets must have
 * the same content type. Its parameter templates are merged additively, and name clashes abort the
 * import.
 */
using System.Collections.Generic;
using System.Linq;
using Octopus.Core.Extensions;
using Octopus.Core.Model.Projects;
using Octopus.Core.Model.Variables;
using Octopus.Core.RelationalStorage;
using Octopus.CoreUtilities.Extensions;
#nullable enable
using Octopus.Server.Extensibility.HostServices.Diagnostics;
using Octopus.Server.MessageContracts.Features.VariableSets;
using Octopus.Shared;

namespace Octopus.ImportExport.DocumentSources
{
    class LibraryVariableSetDocumentSource : DocumentSourceBase<LibraryVariableSet, string>
    {
        readonly LibraryVariablesDocumentSource libraryVariablesDocumentSource;

        public LibraryVariableSetDocumentSource(LibraryVariablesDocumentSource libraryVariablesDocumentSource)
        {
            this.libraryVariablesDocumentSource = libraryVariablesDocumentSource;
        }

        public void ProcessDocumentsForExport(ExportContext context,
            string[] ids,
            ImportExportBreadcrumb exportBreadcrumb)
        {
            // The callback only logs. Sets processed in an earlier pass do not appear in
            // NewlyProcessed, so their variables are not exported again.
            var documents = context.DocumentProcessor.Process<LibraryVariableSet>(ids, lvs =>
            {
                context.WithinLogContext<LibraryVariableSet>($"Exported '{lvs.Name}'");
            });

            var lvss = documents.NewlyProcessed.Select(x => x.Document).ToArray();
            // The log-context block runs only when at least one set was newly processed in this
            // call.
            if (lvss.Any())
            {
                context.WithinLogContext<LibraryVariableSet>(taskLog => {

                    foreach (var lvs in lvss)
                    {
                        exportBreadcrumb.WithinChildBreadcrumb<LibraryVariableSet>(lvs.Name, breadcrumb =>
                        {
                            libraryVariablesDocumentSource.ProcessDocumentsForExport(context, lvs, breadcrumb);
                        }, taskLog);
                    }
                });
            }
        }

        public ImportProcessingResult<LibraryVariableSet, string> ImportDocuments(ImportContext context,
            string[] ids,
            ImportExportBreadcrumb importBreadcrumb)
        {
            return context.WithinLogContext<LibraryVariableSet, ImportProcessingResult<LibraryVariableSet, string>>(taskLog => {

                // Each set is imported inside its own child breadcrumb, and the mapping returned
                // by ImportLibraryVariableSet becomes part of the result.
                var results = context.DocumentProcessor.Process<LibraryVariableSet, string>(ids, importedLibraryVariableSet =>
                {
                    return importBreadcrumb.WithinChildBreadcrumb(importedLibraryVariableSet.Document, breadcrumb =>
                    {
                        return ImportLibraryVariableSet(context, importedLibraryVariableSet);
                    }, taskLog);
                });

                // Reloads the stored sets by their target ids, keyed by Id. The indexer on the
                // next lines assumes every newly processed TargetId was found.
                var resultsDictionary = context.QueryExecutor.LoadManyRequired<LibraryVariableSet, string>(results.NewlyProcessed.Select(x => x.TargetId)).ToDictionary(x => x.Id, x => x);

                // Variables are imported only after every set in the batch has been created or
                // matched. Each import uses the original id to find the source variables and the
                // reloaded set as the new owner.
                foreach (var mapping in results.NewlyProcessed)
                {
                    var libraryVariableSet = resultsDictionary[mapping.TargetId];
                    importBreadcrumb.WithinChildBreadcrumb(libraryVariableSet, breadcrumb =>
                    {
                        libraryVariablesDocumentSource.ImportDocuments(context, mapping.OriginalId, libraryVariableSet, taskLog, importBreadcrumb);
                    }, taskLog);
                }

                return results;
            });
        }

        ImportedDocumentMapping<LibraryVariableSet, string> ImportLibraryVariableSet(ImportContext context,
            ImportDocument<LibraryVariableSet, string> importedLibraryVariableSet)
        {
            // Matching is by exact Name only. If several stored sets share the name, the first one
            // returned is used.
            var mappedLibraryVariableSet = context.QueryExecutor.Query<LibraryVariableSet>().Where(l => l.Name == importedLibraryVariableSet.Document.Name)
                .FirstOrDefault();

            if (mappedLibraryVariableSet != null)
            {
                // A library variable set and a script module cannot share a name. Example:
                // importing script module 'Common' when a library variable set 'Common' exists
                // throws with both types named in the message.
                if (mappedLibraryVariableSet.ContentType != importedLibraryVariableSet.Document.ContentType)
                {
                    throw new LibraryVariableSetAndScriptModuleNameClashException(importedLibraryVariableSet.Document.Name,
                        importedLibraryVariableSet.Document.ContentType, mappedLibraryVariableSet.ContentType);
                }

                // The existing set keeps its Id and gains any new templates. The mapping below
                // therefore points the imported original id at the existing set's id.
                MergeTemplates(importedLibraryVariableSet, mappedLibraryVariableSet);

                Update(mappedLibraryVariableSet, context.QueryExecutor);

                context.WithinLogContext<LibraryVariableSet>($"Matched existing {GetText(mappedLibraryVariableSet.ContentType)} '{mappedLibraryVariableSet.Name}' ({mappedLibraryVariableSet.Id})");
                return new ImportedDocumentMapping<LibraryVariableSet, string>(importedLibraryVariableSet.OriginalId, mappedLibraryVariableSet);
            }

            // With no match, the imported document itself is moved into the target space and
            // inserted. Its mapping pairs the original id with the newly stored set.
            mappedLibraryVariableSet = importedLibraryVariableSet.Document;
            mappedLibraryVariableSet.ChangeSpaceId(context.SpaceId);

            Insert(mappedLibraryVariableSet, context.QueryExecutor);

            context.WithinLogContext<LibraryVariableSet>($"Created new {GetText(mappedLibraryVariableSet.ContentType)} '{mappedLibraryVariableSet.Name}' ({mappedLibraryVariableSet.Id})");
            return new ImportedDocumentMapping<LibraryVariableSet, string>(importedLibraryVariableSet.OriginalId, mappedLibraryVariableSet);
        }

        void MergeTemplates(ImportDocument <LibraryVariableSet, string> importedLibraryVariableSet, LibraryVariableSet mappedLibraryVariableSet)
        {
            // Works on a copy that starts with the existing templates. Existing templates are
            // never removed or overwritten; imported ones can only be added.
            var templates = new List<ActionTemplateParameter>(mappedLibraryVariableSet.Templates);

            foreach (var importedTemplate in importedLibraryVariableSet.Document.Templates)
            {
                // An imported template whose Id matches an existing one, ignoring case, is
                // skipped, and the existing version wins. SingleOrDefault throws if the list
                // already holds two templates with that Id.
                if (templates.SingleOrDefault(t => t.Id.EqualsIgnoreCase(importedTemplate.Id)) is null)
                {
                    // A template with a new Id but a name already in the list is rejected.
                    // Example: existing {Id 'T1', Name 'Port'} plus imported {Id 'T2', Name
                    // 'port'} throws. Because added templates join the list, two imported
                    // templates that share a name also clash.
                    if (templates.SingleOrDefault(t => !t.Id.EqualsIgnoreCase(importedTemplate.Id) 
                        && t.Name.EqualsIgnoreCase(importedTemplate.Name)) is not null)
                    {
                        throw new CannotMergeLibraryTemplateException(importedLibraryVariableSet.Document.Name, importedTemplate.Name);
                    }

                    templates.Add(importedTemplate);
                }
            }

            // The merged list replaces the templates on the matched set before it is passed to
            // Update.
            mappedLibraryVariableSet.ChangeTemplates(templates);
        }

        /// <summary>
        /// Supplies the wording for log lines and both exception messages. Any content type other
        /// than ScriptModule reads as a library variable set.
        /// </summary>
        static string GetText(VariableSetContentType contentType) => contentType == VariableSetContentType.ScriptModule ? "script module" : "library variable set";

        /// <summary>
        /// Raised when an imported template has a new Id but the same name as an existing template.
        /// </summary>
        class CannotMergeLibraryTemplateException : ControlledFailureException
        {
            public CannotMergeLibraryTemplateException(string importedLibraryVariableSetName, string importedTemplateName) 
                : base($"The library variable set '{importedLibraryVariableSetName}' could not be imported because it contains a variable template '{importedTemplateName}' that has the same name as an existing template with a different Id. Please rename one of the variable templates and try again" )
            { }
        }

        /// <summary>
        /// Raised when a library variable set and a script module share a name.
        /// </summary>
        class LibraryVariableSetAndScriptModuleNameClashException : ControlledFailureException
        {
            public LibraryVariableSetAndScriptModuleNameClashException(string clashingName, VariableSetContentType importedType, VariableSetContentType existingType)
            : base($"The {GetText(importedType)} '{clashingName}' could not be imported because a {GetText(existingType)} has the same name. Please rename one of them and try again" )
            { }
        }
    }
}
