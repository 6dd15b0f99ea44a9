/*
 * Base for document sources that export and import variable sets. On export, it rejects variables
 * scoped to a target role, hands the environment, tenant tag and tenant ids found in variable
 * scopes to their document sources, and passes every variable to each variable-type source. On
 * import, MapImportedVariables first imports the environments, tenants and tags named in scopes,
 * and, for project sets only, the channels, the project's runbooks and the project itself. It then
 * rewrites each variable's scope through those import results and runs it through the
 * variable-type sources. MergeVariables pairs the mapped variables with the target's existing ones
 * by name and scope, and returns the merged set with counts in a VariableMappingResult.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Octopus.Core.Extensions;
using Octopus.Core.Model.Environments;
using Octopus.Core.Model.Projects;
using Octopus.Core.Model.TagSets;
using Octopus.Core.Model.Tenants;
using Octopus.Core.Model.Variables;
using Octopus.CoreUtilities.Extensions;
using Octopus.ImportExport.DocumentSources.VariableDocumentSources;
using Octopus.Server.MessageContracts.Features.DeploymentEnvironments;
using Octopus.Server.MessageContracts.Features.Projects.Channels;
using Octopus.Server.MessageContracts.Features.Tenants;
using Octopus.Variables;
using Octopus.Server.Extensibility.HostServices.Diagnostics;
using Octopus.Server.MessageContracts.Features.Projects;

namespace Octopus.ImportExport.DocumentSources
{
    abstract class VariableSetsDocumentSource<TModel> : DocumentSourceBase<TModel, VariableSetIdentifier>
        where TModel : VariableSet
    {
        /// <summary>
        /// Scope fields that export refuses; a variable scoped by any of these makes export throw
        /// instead of silently losing that scope.
        /// </summary>
        static readonly ScopeField[] invalidScopes = {
            ScopeField.TargetRole
        };

        readonly LifecycleAwareEnvironmentDocumentSource environmentDocumentSource;
        readonly ChannelDocumentSource channelDocumentSource;
        readonly TenantDocumentSource tenantDocumentSource;
        readonly TagSetDocumentSource tagSetDocumentSource;
        readonly RunbookDocumentSource runbookDocumentSource;
        /// <summary>
        /// Wrapped in Lazy and only read through Value in the project branch of
        /// MapImportedVariables, so library-only imports never construct the project document
        /// source.
        /// </summary>
        readonly Lazy<ProjectDocumentSource> projectDocumentSource;
        /// <summary>
        /// Per-variable-type hooks: on export each one sees every variable, and on import each
        /// one's output feeds the next, in enumeration order.
        /// </summary>
        readonly IEnumerable<IVariableDocumentSource> variableTypeDocumentSources;

        public VariableSetsDocumentSource(LifecycleAwareEnvironmentDocumentSource environmentDocumentSource,
            ChannelDocumentSource channelDocumentSource,
            TenantDocumentSource tenantDocumentSource,
            TagSetDocumentSource tagSetDocumentSource,
            IEnumerable<IVariableDocumentSource> variableTypeDocumentSources,
            RunbookDocumentSource runbookDocumentSource,
            Lazy<ProjectDocumentSource> projectDocumentSource)
        {
            this.environmentDocumentSource = environmentDocumentSource;
            this.channelDocumentSource = channelDocumentSource;
            this.tenantDocumentSource = tenantDocumentSource;
            this.tagSetDocumentSource = tagSetDocumentSource;
            this.variableTypeDocumentSources = variableTypeDocumentSources;
            this.runbookDocumentSource = runbookDocumentSource;
            this.projectDocumentSource = projectDocumentSource;
        }

        protected void ProcessEntityDocumentsFromVariablesForExport<TVariableSet>(ExportContext context, TVariableSet variableSet, ImportExportBreadcrumb exportBreadcrumb)
            where TVariableSet : VariableSet
        {
            // Check that we don't have any variables scoped to invalid scopes -- we are expecting to throw this way
            // now rather than silently removing.
            var invalidScopedTo = variableSet.Variables
                .Where(v => v.Scope.Keys.Any(s => invalidScopes.Contains(s)))
                .Select(v => v.Name)
                .Distinct()
                .ToArray();

            // The names are made distinct, so a variable name carrying several offending scope
            // values is listed once in the message.
            if (invalidScopedTo.Any())
            {
                throw new UnsupportedExportScenarioException(
                    "Variables with the following scopes are not currently supported: " + string.Join(", ", invalidScopes) + ". " + "Found variables named " +
                    string.Join(", ", invalidScopedTo));
            }

            // Every environment id in any variable's scope, with nulls skipped, is converted to a
            // typed id so those environment documents are exported alongside the set.
            var environments = variableSet.Variables
                .SelectMany(v => v.Scope.IsScopedTo(ScopeField.Environment) ? v.Scope[ScopeField.Environment].ToArray() : Array.Empty<string>())
                .Where(x => x != null)
                .Select(x => x.ToDeploymentEnvironmentId())
                .ToArray();
            environmentDocumentSource.ProcessDocumentsForExport(context, environments, exportBreadcrumb);

            // Tag ids stay plain strings because the tag set source resolves them by tag id rather
            // than by tag set.
            var tags = variableSet.Variables
                .SelectMany(v => v.Scope.IsScopedTo(ScopeField.TenantTag) ? v.Scope[ScopeField.TenantTag].ToArray() : Array.Empty<string>())
                .Where(x => x != null).ToArray();
            tagSetDocumentSource.ProcessDocumentsToExportByTagIds(context, tags);

            // Tenants referenced by scope are exported with the same breadcrumb, so they are
            // traced back to this variable set.
            var tenants = variableSet.Variables
                .SelectMany(v => v.Scope.IsScopedTo(ScopeField.Tenant) ? v.Scope[ScopeField.Tenant].ToArray() : Array.Empty<string>())
                .Where(x => x != null)
                .Select(x => x.ToTenantId())
                .ToArray();
            tenantDocumentSource.ProcessDocumentsToExportByTenantIds(context, tenants, exportBreadcrumb);


            // Runs after the scope-referenced documents, giving every variable-type source a pass
            // over each variable.
            foreach (var variable in variableSet.Variables)
            {
                foreach (var variableTypeDocSource in variableTypeDocumentSources)
                {
                    variableTypeDocSource.ProcessDocumentsForExport(context, variable, exportBreadcrumb);
                }
            }
        }

        /// <summary>
        /// Library merges pass overwriteExisting false and null project ids, so mapping skips
        /// channels, runbooks and the project, and an existing variable always wins over a matching
        /// import.
        /// </summary>
        protected VariableMappingResult MergeVariablesForLibraryVariables(ImportContext context, ReadOnlyVariableCollection existingVariables,
            ReadOnlyVariableCollection newVariables, ITaskLog taskLog, 
            ImportExportBreadcrumb importBreadcrumb)
        {
            return MergeVariables(existingVariables, newVariables, context, false, null, null, taskLog, importBreadcrumb);
        }

        /// <summary>
        /// Project merges overwrite: an imported variable matching an existing one by name and
        /// scope replaces it in the result.
        /// </summary>
        protected VariableMappingResult MergeVariablesForProjectVariables(ImportContext context, ReadOnlyVariableCollection existingVariables, ReadOnlyVariableCollection newVariables, 
            ProjectId importedProjectId, ProjectId targetParentId, ITaskLog taskLog, ImportExportBreadcrumb<Project> importBreadcrumb)
        {
            return MergeVariables(existingVariables, newVariables, context, true, importedProjectId, targetParentId, taskLog, importBreadcrumb);
        }

        VariableMappingResult MergeVariables(ReadOnlyVariableCollection existingVariables,
            ReadOnlyVariableCollection newVariables, ImportContext context, bool overwriteExisting,
            ProjectId importedProjectId, ProjectId targetParent, ITaskLog taskLog, ImportExportBreadcrumb importBreadcrumb)
        {
            // From now on, the new variables are directly comparable to the existing variables
            var mappedNewVariables = MapImportedVariables(newVariables, context, importedProjectId, targetParent, taskLog, importBreadcrumb);
            // Existing variables keep their original order, and unmatched imported ones follow
            // after them.
            var variables = new VariableCollection();

            var added = 0;
            var modified = 0;
            var unmodified = 0;
            // Find all new variables that match To existing variables
            var newVariablesWithExistingMatch = new List<VariableDeclaration>();

            // Each existing variable claims at most one imported variable, and claimed ones drop
            // out of later searches, so two existing variables with the same name and scope pair
            // with two different imports.
            foreach (var existingVariable in existingVariables)
            {
                // The stable OrderBy puts a candidate with the same Id first, so an Id match wins
                // among name-and-scope matches, but an Id alone never makes a match.
                var firstMatch = mappedNewVariables
                    .Where(v => !newVariablesWithExistingMatch.Contains(v))
                    .OrderBy(v => v.Id == existingVariable.Id ? 1 : 2)
                    .FirstOrDefault(v =>
                        v.Name.EqualsIgnoreCase(existingVariable.Name)
                        && v.Scope.Equals(existingVariable.Scope));

                // Example: existing X (Id 1, scope Prod), imports x (Id 1, Prod) and X (Id 2,
                // Prod); x wins on Id, so a project merge stores x with modified 1, while a
                // library merge keeps X with unmodified 1, and X (Id 2) is added later either way.
                if (firstMatch != null && overwriteExisting)
                {
                    modified++;
                    variables.Add(firstMatch);
                }
                else
                {
                    unmodified++;
                    variables.Add(existingVariable);
                }

                // The match is claimed even when not overwriting, so in a library merge the
                // matched import is dropped rather than added as a second copy.
                if (firstMatch != null)
                    newVariablesWithExistingMatch.Add(firstMatch);
            }

            // Only unclaimed imports are added, and Except also yields each distinct element once.
            foreach (var newVariable in mappedNewVariables.Except(newVariablesWithExistingMatch))
            {
                added++;
                // The Id check covers existing variables and earlier additions alike; on a clash
                // the copy made by Duplicate is stored instead of the import itself.
                if (variables.Any(v => v.Id.Equals(newVariable.Id)))
                {
                    var duplicateVariableOfExistingId = newVariable.Duplicate(v => { });
                    variables.Add(duplicateVariableOfExistingId);
                }
                else
                {
                    variables.Add(newVariable);
                }
            }

            // Added counts every unclaimed import, including those stored as duplicates; in a
            // library merge, matched imports count toward none of the three totals.
            return new VariableMappingResult(variables.AsReadOnly(), added, modified, unmodified);
        }

        protected ReadOnlyVariableCollection MapImportedVariablesForProjectVariables(ImportContext context, ReadOnlyVariableCollection importedVariables,
            ProjectId importedProjectId,
            ProjectId? targetProjectId, ITaskLog taskLog, ImportExportBreadcrumb importBreadcrumb)
        {
            // Exposes the mapping step on its own, without merging into existing variables.
            return MapImportedVariables(importedVariables, context, importedProjectId, targetProjectId, taskLog, importBreadcrumb);
        }

        protected ReadOnlyVariableCollection MapImportedVariablesForLibraryVariables(ImportContext context, ReadOnlyVariableCollection importedVariables, ITaskLog taskLog, ImportExportBreadcrumb importBreadcrumb)
        {
            // With a null target project, MapImportedVariables skips all project-only imports.
            return MapImportedVariables(importedVariables, context, null!, null!, taskLog, importBreadcrumb);
        }

        ReadOnlyVariableCollection MapImportedVariables(ReadOnlyVariableCollection importedVariables, ImportContext context,
            ProjectId? importedProjectId, ProjectId? targetProjectId, ITaskLog taskLog, ImportExportBreadcrumb importBreadcrumb)
        {

            // Note: Environments are going to use IDs across the board for scopes
            var environmentIds = importedVariables.Where(v => v.Scope.IsScopedTo(ScopeField.Environment))
                .SelectMany(v => v.Scope[ScopeField.Environment])
                .Distinct()
                .Select(x => x.ToDeploymentEnvironmentId())
                .ToArray();

            // Environments are imported for every variable set, and the result maps the exported
            // ids that FixVariableScope later rewrites.
            var resultantEnvironments = environmentDocumentSource.ImportDocuments(context, environmentIds.Select(x => x).ToArray(), importBreadcrumb);

            // These three stay null for library sets and are passed on to
            // ProcessVariableDeclaration as they are.
            ImportProcessingResult<Channel, string> resultantChannels = null!;
            ImportProcessingResult<Runbook, RunbookIdentifier> resultantRunbooks = null;
            ImportProcessingResult<Project, string> resultantProject = null!;
            // Channels, runbooks and the project exist only within a project, so they are imported
            // only when a target project is given.
            if (targetProjectId != null)
            {
                var channelIds = importedVariables.Where(v => v.Scope.IsScopedTo(ScopeField.Channel))
                    .SelectMany(v => v.Scope[ScopeField.Channel])
                    .Distinct()
                    .Select(cid => cid.ToChannelId()).ToArray();

                resultantChannels = channelDocumentSource.ImportDocuments(context, channelIds);
                // Runbooks are imported by the imported and target project ids rather than by the
                // runbook ids found in scopes.
                resultantRunbooks = runbookDocumentSource.ImportDocuments(context, importedProjectId, targetProjectId, importBreadcrumb);
                // The single imported project is wrapped in a result with no extra mappings, so it
                // can flow through the same FixVariableScope path as the other documents.
                resultantProject = new ImportProcessingResult<Project, string>(new[] { projectDocumentSource.Value.ImportDocument(context, importedProjectId) }, Array.Empty<ImportedDocumentMapping<Project, string>>());
            }

            var tenantIds = importedVariables.Where(v => v.Scope.IsScopedTo(ScopeField.Tenant))
                .SelectMany(v => v.Scope[ScopeField.Tenant])
                .Distinct()
                .Select(x => x.ToTenantId())
                .ToArray();
            // Tenant and tag imports run for both library and project sets.
            var resultantTenants = tenantDocumentSource.ImportDocuments(context, tenantIds, importBreadcrumb);

            var tagIds = importedVariables.Where(v => v.Scope.IsScopedTo(ScopeField.TenantTag))
                .SelectMany(v => v.Scope[ScopeField.TenantTag])
                .Distinct().ToArray();
            var tagResult = tagSetDocumentSource.ImportDocumentsByTagIds(context, tagIds, importBreadcrumb);

            // Each variable is mapped on its own, but all of them share the import results
            // gathered above.
            return new VariableCollection(importedVariables.Select(v => ProcessVariableDeclaration(context, v, resultantEnvironments,
                resultantChannels, resultantTenants, tagResult, resultantRunbooks, resultantProject, taskLog, importBreadcrumb))).AsReadOnly();

        }

        VariableDeclaration ProcessVariableDeclaration(ImportContext context, VariableDeclaration variable,
            ImportProcessingResult<DeploymentEnvironmentBase, string> resultantEnvironments,
            ImportProcessingResult<Channel, string> resultantChannels,
            ImportProcessingResult<Tenant, string> resultantTenants,
            ImportProcessingResult<Tag, string> resultantTenantTags,
            ImportProcessingResult<Runbook, RunbookIdentifier> resultantRunbooks,
            ImportProcessingResult<Project, string> resultantProject,
            ITaskLog taskLog,
            ImportExportBreadcrumb importBreadcrumb)
        {

            // Each FixVariableScope call takes the import result for its scope field, and the
            // chain ends by unwrapping the declaration.
            var fixedVariable = variable.WithLog(taskLog)
                .FixVariableScope(ScopeField.Environment, resultantEnvironments)
                .FixVariableScope(ScopeField.Channel, resultantChannels)
                .FixVariableScope(ScopeField.Tenant, resultantTenants)
                .FixVariableScope(ScopeField.TenantTag, resultantTenantTags)
                .FixVariableScope(ScopeField.Runbook, resultantRunbooks)
                .FixVariableScope(ScopeField.Runbook, resultantProject)
                .VariableDeclaration;

            // The sources run in enumeration order, and each one receives the declaration returned
            // by the previous one, so their order can change the result.
            foreach (var variableTypeDocSource in variableTypeDocumentSources)
            {
                fixedVariable = variableTypeDocSource.ImportDocument(context, fixedVariable, taskLog, importBreadcrumb);
            }

            return fixedVariable;
        }
    }
}
