/*
 * Exports a step template together with all of its stored version rows, and imports such an export
 * back as a matching set of templates and version rows in the target space. Export loads the
 * latest ActionTemplate and its ActionTemplateVersion rows, hands each one to the per-action-type
 * and dependency sources, then passes on any community template ids it uses. Import walks the
 * exported versions from oldest to newest and then the latest. Each one is matched to an existing
 * template by name and version, reused if it matches, or stored as a new template, a new latest
 * version or an older version row. Each chosen document's original id is then mapped to the
 * database row that holds the same version number once all inserts are done.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using Octopus.Core;
using Octopus.Core.Extensions;
using Octopus.Core.Model;
using Octopus.Core.Model.Exceptions;
using Octopus.Core.Model.Projects;
using Octopus.Core.RelationalStorage;
using Octopus.ImportExport.DocumentSources.ActionDocumentSources;
using Octopus.Server.Extensibility.HostServices.Diagnostics;
using Octopus.Shared;

namespace Octopus.ImportExport.DocumentSources
{
    /// <summary>
    /// Keys its documents by string id and also works with ActionTemplateVersion rows, which point
    /// back to their latest template through LatestActionTemplateId.
    /// </summary>
    class ActionTemplateDocumentSource : DocumentSourceBase<IActionTemplate, string>
    {
        /// <summary>
        /// Receives the community template ids found during export, and imports those templates
        /// before an imported template's community id is rewritten.
        /// </summary>
        readonly CommunityActionTemplateDocumentSource communityActionTemplateDocumentSource;
        /// <summary>
        /// Only the entries whose ActionType equals a template's ActionType are run for that
        /// template, on both export and import.
        /// </summary>
        readonly ISpecificActionTypeDocumentSource[] specificActionTypeDocumentSources;
        /// <summary>
        /// Every entry is run for every template, whatever its action type.
        /// </summary>
        readonly IActionTemplateDocumentSource[] actionTemplateDocumentSources;

        public ActionTemplateDocumentSource(CommunityActionTemplateDocumentSource communityActionTemplateDocumentSource,
            ISpecificActionTypeDocumentSource[] specificActionTypeDocumentSources,
            IActionTemplateDocumentSource[] actionTemplateDocumentSources)
        {
            this.communityActionTemplateDocumentSource = communityActionTemplateDocumentSource;
            this.specificActionTypeDocumentSources = specificActionTypeDocumentSources;
            this.actionTemplateDocumentSources = actionTemplateDocumentSources;
        }

        /// <summary>
        /// The version argument must be the latest template's Version or the Version of one of its
        /// stored rows; otherwise export fails before anything is processed.
        /// </summary>
        public void ProcessDocumentsForExport(ExportContext context, string actionTemplateId, int version, ImportExportBreadcrumb exportBreadcrumb)
        {
            var actionTemplate = context.QueryExecutor.Load<ActionTemplate>(actionTemplateId);

            if (actionTemplate == null)
                throw new EntityNotFoundException($"'{actionTemplateId}' was not found")
                    .WithEntityType<ActionTemplate>().WithData("Id", actionTemplateId);

            // Version rows are found by the latest template id they point to, so this includes
            // every earlier version stored for this template.
            var actionTemplateVersions = context.QueryExecutor.Query<ActionTemplateVersion>()
                .Where(atv => atv.LatestActionTemplateId == actionTemplateId)
                .ToArray();

            AssertTemplateVersionReferenceValid(version, actionTemplate, actionTemplateVersions);

            context.WithinLogContext<ActionTemplate>(taskLog =>
            {
                exportBreadcrumb.WithinChildBreadcrumb<ActionTemplate>(actionTemplate.Name, breadcrumb =>
                {
                    // The first lambda exports references before returning the document. Its
                    // NewlyProcessed result is used below, so templates already handled by the
                    // processor add no community ids a second time.
                    var processedTemplates = context.DocumentProcessor.Process<ActionTemplate>(
                        () =>
                        {
                            ProcessReferencesForExport(context, new[] { actionTemplate }, taskLog, breadcrumb);

                            return [new ExportDocument<ActionTemplate>(actionTemplate)];
                        },
                        at => { taskLog.Info($"Exported '{at.Name}'"); });

                    context.DocumentProcessor.Process(
                        () =>
                        {
                            // All stored version rows of the template are exported, alongside the
                            // latest template.
                            ProcessReferencesForExport(context, actionTemplateVersions, taskLog, breadcrumb);

                            return actionTemplateVersions.Select(at => new ExportDocument<ActionTemplateVersion>(at)).ToArray();
                        },
                        _ => { });

                    // Only community-based templates contribute ids, and Distinct ensures each
                    // community template is passed once.
                    var communityActionTemplateIds = processedTemplates
                        .NewlyProcessed
                        .Where(at => at.Document.IsBasedOnCommunityTemplate())
                        .Select(at => at.Document.CommunityActionTemplateId)
                        .Distinct()
                        .ToArray();

                    communityActionTemplateDocumentSource.ProcessDocumentsForExport(context, communityActionTemplateIds);
                });
            }, null);
        }

        /// <summary>
        /// Builds the list of valid numbers as the latest Version followed by every row's Version.
        /// For example, with latest 5 and rows 3 and 4, asking for 2 throws.
        /// </summary>
        static void AssertTemplateVersionReferenceValid(int version, ActionTemplate actionTemplate, ActionTemplateVersion[] actionTemplateVersions)
        {
            if (!new[] { actionTemplate.Version }.Concat(actionTemplateVersions.Select(a => a.Version)).Contains(version))
                throw new Exception(
                    $"Version {version} of the '{actionTemplate.Name}' ({actionTemplate.Id}) step template could not be found");
        }

        /// <summary>
        /// Works for both ActionTemplate and ActionTemplateVersion because both are handled as
        /// IActionTemplate. Each template runs its type-specific sources first and then every
        /// dependency source.
        /// </summary>
        void ProcessReferencesForExport(ExportContext context, IEnumerable<IActionTemplate> actionTemplates, ITaskLog taskLog, ImportExportBreadcrumb exportBreadcrumb)
        {
            foreach (var actionTemplate in actionTemplates)
            {
                taskLog.Verbose($"Processing action template '{actionTemplate.Name}' v{actionTemplate.Version} ({actionTemplate.ActionType})");

                // Find all the specific source of the current action template
                foreach (var actionDocumentSource in specificActionTypeDocumentSources
                    .Where(actionDocumentSource => actionDocumentSource.ActionType == actionTemplate.ActionType))
                {
                    actionDocumentSource.ProcessForExport(context, taskLog, actionTemplate, exportBreadcrumb);
                }

                // Process all the action template dependencies of the current action template
                foreach (var actionTemplateDocumentSource in actionTemplateDocumentSources)
                {
                    actionTemplateDocumentSource.ProcessForExport(context, actionTemplate, exportBreadcrumb);
                }
            }
        }

        /// <summary>
        /// Imports every exported version of the template but returns only the mapping for the
        /// requested version's original id. The full import runs inside the processor callback, so
        /// it runs only when the processor decides the chosen document needs importing.
        /// </summary>
        public ImportedDocumentMapping<IActionTemplate, string> ImportDependencies(ImportContext context, string actionTemplateId, int version, ImportExportBreadcrumb importBreadcrumb)
        {
            return context.WithinLogContext<ActionTemplate, ImportedDocumentMapping<IActionTemplate, string>>(taskLog =>
            {
                // Looks up the latest template in the export by its original id; the ?? throw
                // gives a clearer message if the provider returns null.
                var importedActionTemplate = context.DocumentProvider.GetRequired<ActionTemplate, string>(actionTemplateId) ??
                                             throw new Exception("Action template not found in export: " + actionTemplateId);

                return importBreadcrumb.WithinChildBreadcrumb(importedActionTemplate.Document, breadcrumb =>
                {
                    // Exported version documents are linked to the template through
                    // LatestActionTemplateId, matching the way export collected them.
                    var actionTemplateVersions = context.DocumentProvider.GetAll<ActionTemplateVersion, string>()
                        .Where(t => t.Document.LatestActionTemplateId == actionTemplateId)
                        .ToList();

                    var correctVersionOfImportedTemplate = GetCorrectVersionOfImportedTemplate(importedActionTemplate, actionTemplateVersions, version);

                    return context.DocumentProcessor.Process<IActionTemplate, string>(() =>
                        {
                            return [correctVersionOfImportedTemplate];
                        }, 
                        actionTemplate => ImportAllVersions(context, importedActionTemplate, actionTemplateVersions, taskLog, breadcrumb)
                            .Single(m => m.OriginalId.Equals(correctVersionOfImportedTemplate.OriginalId)))
                        .GetMapping(correctVersionOfImportedTemplate.OriginalId);
                    });
            });
        }

        // Note that these are all previous versions of the template, with the current template being the last item in the list.
        ImportedDocumentMapping<IActionTemplate, string>[] ImportAllVersions(
            ImportContext context,
            ImportDocument<ActionTemplate, string> actionTemplate,
            ICollection<ImportDocument<ActionTemplateVersion, string>> actionTemplateVersions,
            ITaskLog taskLog,
            ImportExportBreadcrumb breadcrumb)
        {
            // The result keeps the order of the import: version documents by ascending Version,
            // then the latest template.
            taskLog.Info($"Processing all versions of action template '{actionTemplate.Document.Name}' ({actionTemplate.Document.ActionType})");

            // Checks for conflicts before any version is written, so a type or community mismatch
            // stops the import up front.
            ThrowIfTemplateTypesAreDifferent(context, actionTemplate.Document, actionTemplateVersions);

            // The ToArray before Concat forces every older version to be imported before the
            // latest template is processed. Each call is passed the latest template's community
            // flag rather than its own.
            var importedTemplates = actionTemplateVersions.OrderBy(a => a.Document.Version)
                .Select(a => ImportedDocumentMapping(context, a, taskLog, breadcrumb, actionTemplate.Document.IsBasedOnCommunityTemplate(), actionTemplateVersions))
                .ToArray()
                .Concat(new[] { ImportedDocumentMapping(context, actionTemplate, taskLog, breadcrumb, actionTemplate.Document.IsBasedOnCommunityTemplate(), actionTemplateVersions) })
                .ToArray();

            // All the step templates have the same ID, so we can just get the first one
            var importedActionTemplateId = GetImportedActionTemplateId(importedTemplates.Select(a => a.Item2).ToArray());

            // Make sure we have an exact mapping of the step templates in the database to their  versions, otherwise when running the step, we could have issues
            var templateVersionsInDatabase = context.QueryExecutor.Query<ActionTemplateVersion>()
                .Where(a => a.LatestActionTemplateId == importedActionTemplateId)
                .ToList()
                .Cast<IActionTemplate>()
                .Concat(new[] { context.QueryExecutor.LoadRequired<ActionTemplate>(importedActionTemplateId) })
                .ToDictionary(a => a.Version, a => a);

            return importedTemplates.Select(a => new ImportedDocumentMapping<IActionTemplate, string>(a.Item1, templateVersionsInDatabase[a.Item2.Version]))
                .ToArray();
        }

        /// <summary>
        /// Collects each ActionTemplate's own Id and each version row's LatestActionTemplateId,
        /// compared without regard to case. More than one distinct id throws, and Single throws if
        /// there are none.
        /// </summary>
        string GetImportedActionTemplateId(IActionTemplate[] importedActionTemplates)
        {
            var templateIds = importedActionTemplates.OfType<ActionTemplate>().Select(a => a.Id)
                .Concat(importedActionTemplates.OfType<ActionTemplateVersion>().Select(a => a.LatestActionTemplateId))
                .ToHashSet(StringComparer.OrdinalIgnoreCase);

            if (templateIds.Count > 1)
                throw new Exception($"Unexpected duplicate action template ID's: {string.Join(", ", templateIds)}");

            return templateIds.Single();
        }

        (string, IActionTemplate) ImportedDocumentMapping<T>(ImportContext context, ImportDocument<T, string> importedActionTemplate, ITaskLog taskLog,
            ImportExportBreadcrumb breadcrumb, bool isBasedOnCommunityTemplate, ICollection<ImportDocument<ActionTemplateVersion, string>> actionTemplateVersions)
            where T : class, IActionTemplate
        {
            var templateName = importedActionTemplate.Document.Name;

            // The lookup also uses the exported version documents, so a template renamed or
            // renumbered at the target can still be found through an earlier version.
            var existingActionTemplate = FindTemplate(context.QueryExecutor, importedActionTemplate.Document, actionTemplateVersions);

            var importedAsType = context.DocumentProvider.GetRequired<ActionTemplate, string>(importedActionTemplate.OriginalId);

            // When the template is community-based, its community id is replaced here with the id
            // that community template received in the target. Everything below therefore sees the
            // target id.
            MapImportCommunityTemplate(context, importedAsType.Document);
            // imported community has been imported into db under new id
            if (existingActionTemplate is not null)
            {
                var existingActionTemplateVersions = FindActionTemplateVersionsForTemplate(context.QueryExecutor, existingActionTemplate);

                // A non-null result means the same version already exists as the latest template
                // or as one of its rows, so nothing new is written.
                var existingTemplateVersion = TryProcessExistingActionTemplate(existingActionTemplate, importedAsType.Document, taskLog, existingActionTemplateVersions, isBasedOnCommunityTemplate);

                // We are processing the same version of the existing template so no need to create a new version
                if (existingTemplateVersion != null)
                    return (importedAsType.OriginalId, existingTemplateVersion);

                var updatedTemplate = AddVersionOfTemplate(context, existingActionTemplate, importedAsType.Document, taskLog, existingActionTemplateVersions, breadcrumb);

                return (importedAsType.OriginalId, updatedTemplate);
            }

            IActionTemplate newActionTemplate = CreateNewActionTemplate(context, importedAsType.Document,
                templateName, taskLog, breadcrumb);

            return (importedAsType.OriginalId, newActionTemplate);
        }

        /// <summary>
        /// Performs the same lookup used for each version. Finding no existing template is not a
        /// conflict, because the template will be created.
        /// </summary>
        void ThrowIfTemplateTypesAreDifferent(ImportContext context, ActionTemplate importedActionTemplate, ICollection<ImportDocument<ActionTemplateVersion, string>> actionTemplateVersions)
        {
            var existingActionTemplate = FindTemplate(context.QueryExecutor, importedActionTemplate, actionTemplateVersions);

            if (existingActionTemplate == null)
                return;

            if (existingActionTemplate.ActionType != importedActionTemplate.ActionType)
                throw new ControlledFailureException($"The import matched an existing step template '{existingActionTemplate.Name}' but the step types did not match. Existing type: '{existingActionTemplate.ActionType}'. Imported type: '{importedActionTemplate.ActionType}'");

            if (importedActionTemplate.IsBasedOnCommunityTemplate() && !existingActionTemplate.IsBasedOnCommunityTemplate())
                throw new ControlledFailureException($"The imported community step template '{importedActionTemplate.Name}' matched an existing custom step template '{existingActionTemplate.Name}'. Please rename your custom step template and try again");

            if (!importedActionTemplate.IsBasedOnCommunityTemplate() && existingActionTemplate.IsBasedOnCommunityTemplate())
                throw new ControlledFailureException($"The imported custom step template '{importedActionTemplate.Name}' matched an existing community step template '{existingActionTemplate.Name}'. Please rename your custom step template and try again");

            // Importing the community template here gives its target id, which must equal the
            // community id already stored on the matched template.
            if (importedActionTemplate.IsBasedOnCommunityTemplate())
            {
                var importedCommunityTemplateId = ImportCommunityStepTemplate(context, importedActionTemplate);

                if (existingActionTemplate.CommunityActionTemplateId != importedCommunityTemplateId)
                    throw new ControlledFailureException($"The imported community step template '{importedActionTemplate.Name}' matched an existing community step template '{existingActionTemplate.Name}' but their community step template Id's did not match. Existing Id: '{existingActionTemplate.CommunityActionTemplateId}'. Imported Id: '{importedCommunityTemplateId}'");
            }
        }

        /// <summary>
        /// Runs before the template or version row is inserted, so its dependencies are in place
        /// first. It uses the same two source groups, in the same order, as export.
        /// </summary>
        void ImportDependencies(ImportContext context, IActionTemplate actionTemplate, ITaskLog taskLog, ImportExportBreadcrumb importBreadcrumb)
        {
            taskLog.Info($"Processing action template '{actionTemplate.Name}' v{actionTemplate.Version} ({actionTemplate.ActionType})");
            // Find the interested document handlers for the specific action template type
            foreach (var specificActionTypeDocumentSource in specificActionTypeDocumentSources
                .Where(actionDocumentSource => actionDocumentSource.ActionType == actionTemplate.ActionType))
            {
                specificActionTypeDocumentSource.ImportActionDependencies(context, taskLog, actionTemplate, importBreadcrumb);
            }

            // Process all the action template dependencies of the current action template
            foreach (var actionTemplateDocumentSource in actionTemplateDocumentSources)
            {
                actionTemplateDocumentSource.ImportActionTemplateDependencies(context, actionTemplate, importBreadcrumb);
            }
        }

        /// <summary>
        /// Changes the document in place; custom templates are left as they are.
        /// </summary>
        void MapImportCommunityTemplate(ImportContext context, ActionTemplate actionTemplate)
        {
            if (!actionTemplate.IsBasedOnCommunityTemplate())
                return;

            var communityActionTemplateId = ImportCommunityStepTemplate(context, actionTemplate);

            actionTemplate.ChangeCommunityActionTemplateId(communityActionTemplateId);
        }

        /// <summary>
        /// The community source may return several mappings; First picks the one for this
        /// template's community id and throws if none is returned.
        /// </summary>
        string ImportCommunityStepTemplate(ImportContext context, ActionTemplate actionTemplate)
        {
            return communityActionTemplateDocumentSource.ImportDocuments(context, new[] { actionTemplate.CommunityActionTemplateId })
                .First(at => at.OriginalId == actionTemplate.CommunityActionTemplateId)
                .TargetId;
        }

        /// <summary>
        /// Checks the latest template before its version rows, so a match on the latest wins.
        /// Returns null when neither matches, which the caller takes as the signal to add a
        /// version.
        /// </summary>
        IActionTemplate? TryProcessExistingActionTemplate(ActionTemplate existingActionTemplate,
            IActionTemplate importedActionTemplate, ITaskLog taskLog, IReadOnlyCollection<ActionTemplateVersion> existingActionTemplateVersions,
            bool isBasedOnCommunityTemplate)
        {
            if (ActionTemplateMatches(existingActionTemplate, importedActionTemplate, isBasedOnCommunityTemplate))
            {
                taskLog.Info($"Import matched existing Step Template '{existingActionTemplate.Name}' ({existingActionTemplate.Id}) with version {existingActionTemplate.Version}");
                return existingActionTemplate;
            }

            var existingTemplateVersion = FindVersion(importedActionTemplate, existingActionTemplateVersions, isBasedOnCommunityTemplate);
            if (existingTemplateVersion != null)
            {
                taskLog.Info($"Import matched existing Step Template '{existingActionTemplate.Name}' ({existingActionTemplate.Id}) with version {existingTemplateVersion.Version}");
                return existingTemplateVersion;
            }

            return null;
        }

        /// <summary>
        /// Community templates are compared by version number only, while custom templates are
        /// compared by ImmutableId. For example, a custom template with a different ImmutableId but
        /// the same version number does not match.
        /// </summary>
        static bool ActionTemplateMatches(IActionTemplate existingActionTemplate, IActionTemplate importedActionTemplate,
            bool isBasedOnCommunityTemplate)
        {
            if (isBasedOnCommunityTemplate)
                return existingActionTemplate.Version == importedActionTemplate.Version;

            return existingActionTemplate.ImmutableId == importedActionTemplate.ImmutableId;
        }

        /// <summary>
        /// Tries the imported document first. Then it tries the exported earlier versions, newest
        /// first among those below the imported Version, and returns the first template any of them
        /// finds.
        /// </summary>
        ActionTemplate? FindTemplate(IReadQueryExecutor queryExecutor, IActionTemplate templateBase, ICollection<ImportDocument<ActionTemplateVersion, string>> actionTemplateVersions)
        {
            var directMatch = FindTemplate(queryExecutor, templateBase);

            if (directMatch != null)
                return directMatch;

            // Look for a match based on prior versions. This is to cater for action template that appear to have duplicates for a step in a project.
            return actionTemplateVersions
                .Where(v => v.Document.Version < templateBase.Version)
                .OrderByDescending(v => v.Document.Version)
                .Select(v => FindTemplate(queryExecutor, v.Document))
                .FirstOrDefault(t => t is not null);
        }

        /// <summary>
        /// Tries three lookups in turn: a latest template with the same name and version, then a
        /// version row with that name and version (resolved to its latest template), then any
        /// template with the same name. The name-only step means a name match is found even when no
        /// version number matches.
        /// </summary>
        ActionTemplate? FindTemplate(IReadQueryExecutor queryExecutor, IActionTemplate templateBase)
        {
            // first match on just the name and version
            var match = queryExecutor.Query<ActionTemplate>().Where(t => t.Name == templateBase.Name && t.Version == templateBase.Version)
                .FirstOrDefault();

            if (match != null)
                return match;

            // Might be a step template with multiple versions so also need to search the versions
            var oldVersion = queryExecutor.Query<ActionTemplateVersion>().Where(v => v.Name == templateBase.Name && v.Version == templateBase.Version)
                .FirstOrDefault();

            if (oldVersion != null)
            {
                // return the latest version
                return queryExecutor.Query<ActionTemplate>().Where(t => t.Id == oldVersion.LatestActionTemplateId).FirstOrDefault();
            }

            return queryExecutor.Query<ActionTemplate>().Where(t => t.Name == templateBase.Name).FirstOrDefault();
        }

        /// <summary>
        /// Returns the latest template when its Version matches. Otherwise it needs exactly one
        /// exported version document with that number: none throws the message below, and two throw
        /// from SingleOrDefault.
        /// </summary>
        ImportDocument<IActionTemplate, string> GetCorrectVersionOfImportedTemplate(
            ImportDocument<ActionTemplate, string> importedActionTemplate,
            List<ImportDocument<ActionTemplateVersion, string>> importedActionTemplateVersions, int version)
        {
            if (importedActionTemplate.Document.Version == version)
                return new ImportDocument<IActionTemplate, string>(importedActionTemplate.Document, importedActionTemplate.OriginalId);

            var templateVersion = importedActionTemplateVersions.SingleOrDefault(t => t.Document.Version == version) ??
                                  throw new Exception($"Action template Version not found in export: {importedActionTemplate.OriginalId}, version: {version}");

            return new ImportDocument<IActionTemplate, string>(templateVersion.Document,
                templateVersion.OriginalId);
        }

        /// <summary>
        /// Sets the target space and name before importing dependencies, and saves right after the
        /// insert so later lookups in the same import can find the row.
        /// </summary>
        IActionTemplate CreateNewActionTemplate(ImportContext context, ActionTemplate newActionTemplate, string templateName, ITaskLog taskLog,
            ImportExportBreadcrumb importBreadcrumb)
        {
            newActionTemplate.ChangeSpaceId(context.SpaceId);
            newActionTemplate.ChangeName(templateName);

            ImportDependencies(context, newActionTemplate, taskLog, importBreadcrumb);
            Insert(newActionTemplate, context.QueryExecutor);
            taskLog.Info($"Created new '{newActionTemplate.Name}' ({newActionTemplate.Id}) with version {newActionTemplate.Version}");
            context.DbContext.SaveChanges();

            return newActionTemplate;
        }

        /// <summary>
        /// Only an older version number that no stored row holds becomes a previous-version row.
        /// Anything else, including an older number already present with different content, becomes
        /// the new latest version.
        /// </summary>
        IActionTemplate AddVersionOfTemplate(ImportContext context, ActionTemplate existingActionTemplate, ActionTemplate newActionTemplate, ITaskLog taskLog, IReadOnlyCollection<ActionTemplateVersion> existingActionTemplateVersions, ImportExportBreadcrumb importBreadcrumb)
        {
            if (newActionTemplate.Version < existingActionTemplate.Version)
            {
                // The export has an older version of the template
                if (!VersionExists(newActionTemplate, existingActionTemplateVersions))
                {
                    return InsertPreviousVersion(context, existingActionTemplate, newActionTemplate, taskLog, importBreadcrumb);
                }
            }

            return InsertNewLatestVersion(context, existingActionTemplate, newActionTemplate, taskLog, importBreadcrumb);
        }

        /// <summary>
        /// Snapshots the current latest into a version row and then replaces it with the imported
        /// template under the same Id. Delete runs before Insert so two templates never share that
        /// Id; both changes are saved together at the end.
        /// </summary>
        IActionTemplate InsertNewLatestVersion(ImportContext context, ActionTemplate existingActionTemplate, ActionTemplate importedActionTemplate, ITaskLog taskLog, ImportExportBreadcrumb importBreadcrumb)
        {
            var versionActionTemplateId = context.IdAllocator.AllocateId<ActionTemplateVersion, string>();
            context.QueryExecutor.Insert(existingActionTemplate.TakeSnapshot(versionActionTemplateId.ToActionTemplateId()));
            taskLog.Info($"Snapshotted version {existingActionTemplate.Version} of '{existingActionTemplate.Name}'");

            var importedActionTemplateVersion = importedActionTemplate.Version;
            // The new latest never falls back or repeats. For example, with existing version 3,
            // importing 7 gives 7, and importing 2 gives 4.
            var newTemplateVersion = Math.Max(existingActionTemplate.Version + 1, importedActionTemplate.Version);

            // The id is already allocated
            importedActionTemplate.WithId(existingActionTemplate.Id);
            importedActionTemplate.OverrideVersion(newTemplateVersion);
            importedActionTemplate.ChangeSpaceId(context.SpaceId);

            ImportDependencies(context, importedActionTemplate, taskLog, importBreadcrumb);

            // Delete the old action template to prevent the same Id existing in the database
            context.QueryExecutor.Delete<ActionTemplate, string>(existingActionTemplate.Id);

            Insert(importedActionTemplate, context.QueryExecutor);
            taskLog.Info(
                $"Imported version {importedActionTemplateVersion} of '{importedActionTemplate.Name}' as version {importedActionTemplate.Version}");
            context.DbContext.SaveChanges();

            return importedActionTemplate;
        }

        /// <summary>
        /// Keeps the imported version number and content, stores them as a version row in the
        /// target space, and points that row at the existing latest template. The latest template
        /// itself is not changed.
        /// </summary>
        IActionTemplate InsertPreviousVersion(ImportContext context, ActionTemplate existingActionTemplate, ActionTemplate newActionTemplate, ITaskLog taskLog, ImportExportBreadcrumb importBreadcrumb)
        {
            var versionActionTemplateId = context.IdAllocator.AllocateId<ActionTemplateVersion, string>();

            var actionTemplateVersion = new ActionTemplateVersion(
                context.SpaceId,
                versionActionTemplateId.ToActionTemplateId(),
                newActionTemplate.Name,
                newActionTemplate.ActionType,
                newActionTemplate.ImmutableId,
                newActionTemplate.Description,
                newActionTemplate.CommunityActionTemplateId,
                newActionTemplate.StepPackageVersion,
                newActionTemplate.Version,
                existingActionTemplate.Id.ToActionTemplateId(),
                newActionTemplate.LogoAttachmentKey,
                newActionTemplate.LogoAttachmentMimeType,
                newActionTemplate.Packages,
                newActionTemplate.GitDependencies,
                newActionTemplate.Properties,
                newActionTemplate.Parameters,
                newActionTemplate.Inputs);

            ImportDependencies(context, actionTemplateVersion, taskLog, importBreadcrumb);

            Insert(actionTemplateVersion, context.QueryExecutor);
            taskLog.Info(
                $"Imported version {actionTemplateVersion.Version} of '{actionTemplateVersion.Name}' as version {actionTemplateVersion.Version}");
            context.DbContext.SaveChanges();

            return actionTemplateVersion;
        }

        /// <summary>
        /// Uses the same matching rule as the latest-template check and returns the first stored
        /// row that matches.
        /// </summary>
        ActionTemplateVersion? FindVersion(IActionTemplate importedActionTemplate, IReadOnlyCollection<ActionTemplateVersion> existingActionTemplateVersions,
            bool isBasedOnCommunityTemplate)
        {
            return existingActionTemplateVersions.FirstOrDefault(atv => ActionTemplateMatches(atv, importedActionTemplate, isBasedOnCommunityTemplate));
        }

        /// <summary>
        /// Loads every stored row that points at this template; the result is materialised so it
        /// can be checked more than once.
        /// </summary>
        static IReadOnlyCollection<ActionTemplateVersion> FindActionTemplateVersionsForTemplate(IReadQueryExecutor queryExecutor, ActionTemplate actionTemplate)
        {
            return queryExecutor.Query<ActionTemplateVersion>().Where(atv => atv.LatestActionTemplateId == actionTemplate.Id).ToList();
        }

        /// <summary>
        /// Compares only version numbers, not content, so any row with the same number counts as
        /// present.
        /// </summary>
        bool VersionExists(IActionTemplate importedActionTemplate, IReadOnlyCollection<ActionTemplateVersion> existingActionTemplateVersions)
        {
            return existingActionTemplateVersions.Any(atv => atv.Version == importedActionTemplate.Version);
        }
    }
}
