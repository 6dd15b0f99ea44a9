/*
 * Exports and imports Git credentials for the action sources that reference them. Export only runs
 * the given IDs through the document processor and logs each one. Import runs
 * ImportGitCredentialDocument per document inside its own child breadcrumb and log block. The
 * result maps each original ID to the stored credential, which callers use to rewrite their
 * references.
 */
using System.Linq;
using Octopus.Core.Model.GitCredentials;
using Octopus.Server.Extensibility.HostServices;
using Octopus.Server.Extensibility.HostServices.Diagnostics;
using Octopus.Server.MessageContracts.Features.GitCredentials;
using Octopus.Shared.Startup;

namespace Octopus.ImportExport.DocumentSources
{
    class GitCredentialsDocumentSource : DocumentSourceBase<GitCredential, string>
    {
        public void ProcessDocumentsForExport(
            ExportContext context,
            string[] credentialIds)
        {
            // The processor's result is not used; unlike accounts, no references are followed
            // after processing.
            context.DocumentProcessor.Process<GitCredential, string>(
                credentialIds,
                credential =>
                {
                    context.WithinLogContext<GitCredential>($"Exported '{credential.Name}'");
                });
        }

        public ImportProcessingResult<GitCredential, string> ImportDocuments(
            ImportContext context,
            string[] gitCredentialIds,
            ImportExportBreadcrumb importBreadcrumb)
        {
            return context.WithinLogContext<GitCredential, ImportProcessingResult<GitCredential, string>>(taskLog =>
            {
                var mappingResult = context.DocumentProcessor.Process<GitCredential, string>(
                    gitCredentialIds,
                    importedGitCredentialDocument => importBreadcrumb.WithinChildBreadcrumb(importedGitCredentialDocument.Document,
                        breadcrumb => ImportGitCredentialDocument(context, importedGitCredentialDocument, breadcrumb),
                        taskLog,
                        LoggingBlockOwnership.HasOwnBlock));

                return mappingResult;
            });
        }
    
        ImportedDocumentMapping<GitCredential, string> ImportGitCredentialDocument(
            ImportContext context,
            ImportDocument<GitCredential, string> importedGitCredentialDocument,
            ImportExportBreadcrumb<GitCredential> breadcrumb)
        {
            var importedCredential = importedGitCredentialDocument.Document;

            // An existing credential is matched by exact name only, with no slug check;
            // FirstOrDefault yields one match if several share the name, or null if none does.
            var existingCredential = context.QueryExecutor
                .Query<GitCredential, string>()
                .Where(gc => gc.Name == importedCredential.Name)
                .FirstOrDefault();

            if (existingCredential != null)
            {
                context.WithinLogContext<GitCredential>($"Matched existing '{existingCredential.Name}' ({existingCredential.Id})");

                // A matched credential is reused as it is: nothing from the imported document is
                // written onto it and no update is issued.
                return new ImportedDocumentMapping<GitCredential, string>(importedGitCredentialDocument.OriginalId, existingCredential);
            }

            // The new credential is moved into the target space before Insert, as on the account
            // path.
            importedCredential.ChangeSpaceId(context.SpaceId);
            Insert(importedCredential, context.QueryExecutor);

            context.WithinLogContext<GitCredential>($"Create new '{importedCredential.Name}' ({importedCredential.Id})");
            return new ImportedDocumentMapping<GitCredential, string>(importedGitCredentialDocument.OriginalId, importedCredential);
        }
    }
}
