/*
 * Handles the Git credentials referenced by the Git dependencies of deployment actions and action
 * templates. The four public entry points only choose the dependency collection and forward it to
 * one shared export or import helper. Export collects the distinct credential IDs and hands them
 * to GitCredentialsDocumentSource. Import imports the referenced credentials and then rewrites
 * each dependency's credential ID to its target ID.
 */
using System.Linq;
using Octopus.Core.Model.GitCredentials;
using Octopus.Core.Model.Projects;
using Octopus.CoreUtilities.Extensions;
using Octopus.ImportExport.DocumentSources.ActionDocumentSources;
using Octopus.Server.Extensibility.HostServices.Model;
using Octopus.Server.MessageContracts.Features.GitCredentials;

namespace Octopus.ImportExport.DocumentSources.ActionDocumentSources
{
    internal class GitCredentialsActionDocumentSource : IActionDocumentSource, IActionTemplateDocumentSource
    {
        private readonly GitCredentialsDocumentSource gitCredentialsDocumentSource;

        public GitCredentialsActionDocumentSource(GitCredentialsDocumentSource gitCredentialsDocumentSource)
        {
            this.gitCredentialsDocumentSource = gitCredentialsDocumentSource;
        }

        public void ProcessForExport(ExportContext context, DeploymentAction action, ImportExportBreadcrumb exportBreadcrumb)
        {
            ExportGitCredentials(context, action.GitDependencies, exportBreadcrumb);
        }

        public void ProcessForExport(ExportContext context, IActionTemplate actionTemplate, ImportExportBreadcrumb exportBreadcrumb)
        {
            ExportGitCredentials(context, actionTemplate.GitDependencies, exportBreadcrumb);
        }

        public void ImportActionDependencies(ImportContext context, DeploymentAction action, ImportExportBreadcrumb importBreadcrumb)
        {
            ImportGitCredentials(context, action.GitDependencies, importBreadcrumb);
        }

        public void ImportActionTemplateDependencies(ImportContext context, IActionTemplate actionTemplate, ImportExportBreadcrumb importBreadcrumb)
        {
            ImportGitCredentials(context, actionTemplate.GitDependencies, importBreadcrumb);
        }

        void ImportGitCredentials(ImportContext context, GitDependencyCollection gitDependencies, ImportExportBreadcrumb importBreadcrumb)
        {
            // A null or empty collection returns here, and one where no dependency names a
            // credential returns after the next line, so the credential source is only called with
            // at least one ID.
            if (gitDependencies.IsNullOrEmpty()) return;

            var credentialIds = gitDependencies?.Where(dependency => dependency.GitCredentialId is not null).Select(dependency => dependency.GitCredentialId!.Value).ToArray();
            if (credentialIds.IsNullOrEmpty()) return;

            var importGitCredentialsResult = gitCredentialsDocumentSource.ImportDocuments(
                context,
                credentialIds,
                importBreadcrumb);

            // Dependencies are updated in place; one whose credential has no mapping in the import
            // result keeps its original ID.
            foreach (var gitDependency in gitDependencies!)
            {
                if (gitDependency.GitCredentialId is null) continue;

                var credentialImportResult = importGitCredentialsResult.GetMapping(gitDependency.GitCredentialId!.Value);

                if (credentialImportResult is not null)
                {
                    // TargetId is the ID of the credential now in the target space, either matched
                    // by name or newly inserted, converted back to the typed credential ID.
                    gitDependency.GitCredentialId = credentialImportResult.TargetId.ToGitCredentialId();
                }
            }
        }

        void ExportGitCredentials(ExportContext context, GitDependencyCollection gitDependencies, ImportExportBreadcrumb exportBreadcrumb)
        {
            if (gitDependencies.IsNullOrEmpty()) return;

            // Distinct collapses repeated references: three dependencies using one credential
            // yield a single ID.
            var credentialIds = gitDependencies
                .Where(gd => gd.GitCredentialId is not null)
                .Select(gd => gd.GitCredentialId!.Value)
                .Distinct()
                .ToArray();

            // Skipped when every dependency lacks a credential, so the credential source is never
            // called with an empty array.
            if (credentialIds.Any())
            {
                gitCredentialsDocumentSource.ProcessDocumentsForExport(context, credentialIds);
            }
        }
    }
}
