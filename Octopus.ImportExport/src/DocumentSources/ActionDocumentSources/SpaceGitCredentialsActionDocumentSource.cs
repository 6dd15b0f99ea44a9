/*
 * Carries the Git credentials referenced by the Git dependencies of an action or action template
 * through export and import. Export hands the distinct credential ids to the space Git credentials
 * document source. Import imports the referenced credentials, then rewrites each dependency's
 * credential id to its target id. Actions and templates share the same two helpers.
 */
using System.Collections.Generic;
using System.Linq;
using Octopus.Core.Model.Projects;
using Octopus.CoreUtilities.Extensions;
using Octopus.ImportExport.DocumentSources;
using Octopus.Server.Extensibility.HostServices.Model;
using Octopus.Server.MessageContracts.Features.GitCredentials;

namespace Octopus.ImportExport.DocumentSources.ActionDocumentSources
{
    internal class SpaceGitCredentialsActionDocumentSource : IActionDocumentSource, IActionTemplateDocumentSource
    {
        readonly SpaceGitCredentialsDocumentSource spaceGitCredentialsDocumentSource;

        public SpaceGitCredentialsActionDocumentSource(SpaceGitCredentialsDocumentSource spaceGitCredentialsDocumentSource)
        {
            this.spaceGitCredentialsDocumentSource = spaceGitCredentialsDocumentSource;
        }

        public void ProcessForExport(ExportContext context, DeploymentAction action, ImportExportBreadcrumb exportBreadcrumb)
        {
            ExportGitCredentials(context, action.GitDependencies.ToArray(), exportBreadcrumb);
        }

        public void ProcessForExport(ExportContext context, IActionTemplate actionTemplate, ImportExportBreadcrumb exportBreadcrumb)
        {
            ExportGitCredentials(context, actionTemplate.GitDependencies.ToArray(), exportBreadcrumb);
        }

        public void ImportActionDependencies(ImportContext context, DeploymentAction action, ImportExportBreadcrumb importBreadcrumb)
        {
            ImportGitCredentials(context, action.GitDependencies.ToArray(), importBreadcrumb);
        }

        public void ImportActionTemplateDependencies(ImportContext context, IActionTemplate actionTemplate, ImportExportBreadcrumb importBreadcrumb)
        {
            ImportGitCredentials(context, actionTemplate.GitDependencies.ToArray(), importBreadcrumb);
        }

        /// <summary>
        /// The dependencies are copied into an array, but the array holds the action's own
        /// dependency objects, so setting GitCredentialId below changes the action itself.
        /// </summary>
        void ImportGitCredentials(ImportContext context, IEnumerable<GitDependency> gitDependencies, ImportExportBreadcrumb importBreadcrumb)
        {
            var usedGitCredentialIds = gitDependencies?.Where(dependency => dependency.GitCredentialId != null)
                                                      .Select(dependency => dependency.GitCredentialId.Value)
                                                      .ToArray();
            // With no dependencies, or none carrying a credential id, nothing is imported and the
            // dependencies stay unchanged.
            if (usedGitCredentialIds.IsNullOrEmpty())
                return;

            var importResults = spaceGitCredentialsDocumentSource.ImportDocuments(context, usedGitCredentialIds, importBreadcrumb);

            foreach (var dependency in gitDependencies)
            {
                if (dependency.GitCredentialId == null)
                    continue;

                // A dependency is rewritten only when the import results hold a mapping for its
                // id; otherwise its original id is kept.
                if (importResults.GetMapping(dependency.GitCredentialId.Value) is { } mapping)
                    dependency.GitCredentialId = mapping.TargetId.ToGitCredentialId();
            }
        }

        void ExportGitCredentials(ExportContext context, IEnumerable<GitDependency> gitDependencies, ImportExportBreadcrumb exportBreadcrumb)
        {
            // Duplicate ids are collapsed here, so a credential shared by several dependencies is
            // exported once; the import path passes its ids without this step.
            var gitCredentialIds = gitDependencies?.Where(gd => gd.GitCredentialId != null)
                                                  .Select(gd => gd.GitCredentialId.Value)
                                                  .Distinct()
                                                  .ToArray();

            // Export is skipped when no dependency names a credential.
            if (gitCredentialIds.Any())
                spaceGitCredentialsDocumentSource.ProcessDocumentsForExport(context, gitCredentialIds);
        }
    }
}
