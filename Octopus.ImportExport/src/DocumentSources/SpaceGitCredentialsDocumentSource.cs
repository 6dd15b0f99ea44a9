/*
 * Carries space-level Git credentials across an export and import. Export passes the requested ids
 * to the document processor and logs each credential's name; no other documents are pulled in.
 * Import runs each id inside its own child breadcrumb. It reuses any target credential with the
 * same name and otherwise inserts the imported one into the target space.
 */
using System.Linq;
using Octopus.Core.Model.GitCredentials.Spaces;
using Octopus.ImportExport.DocumentSources;
using Octopus.Server.Extensibility.HostServices.Diagnostics;

namespace Octopus.ImportExport.DocumentSources
{
    class SpaceGitCredentialsDocumentSource : DocumentSourceBase<SpaceGitCredential, string>
    {
        public void ProcessDocumentsForExport(
            ExportContext context,
            string[] credentialIds)
        {

            // No referenced documents are exported alongside the credentials, so the processor's
            // result is not inspected.
            context.DocumentProcessor.Process<SpaceGitCredential, string>(
                credentialIds,
                credential =>
                    context.WithinLogContext<SpaceGitCredential>($"Exported '{credential.Name}'"));
        }

        public ImportProcessingResult<SpaceGitCredential, string> ImportDocuments(
            ImportContext context,
            string[] gitCredentialIds,
            ImportExportBreadcrumb importBreadcrumb)
        {
            return context.WithinLogContext<SpaceGitCredential, ImportProcessingResult<SpaceGitCredential, string>>(taskLog =>
                context.DocumentProcessor.Process<SpaceGitCredential, string>(
                    gitCredentialIds,
                    importedGitCredentialDocument => importBreadcrumb.WithinChildBreadcrumb(
                        importedGitCredentialDocument.Document,
                        breadcrumb => ImportGitCredentialDocument(context, importedGitCredentialDocument, breadcrumb), taskLog)));
        }

        private ImportedDocumentMapping<SpaceGitCredential, string> ImportGitCredentialDocument(ImportContext context,
            ImportDocument<SpaceGitCredential, string> importedGitCredentialDocument,
            ImportExportBreadcrumb<SpaceGitCredential> breadcrumb)
        {
            var importedCredential = importedGitCredentialDocument.Document;

            // Matching is by Name only, and the first hit is taken. The slug plays no part here.
            var matchedCredential = context.QueryExecutor.Query<SpaceGitCredential, string>().Where(gc => gc.Name == importedCredential.Name).FirstOrDefault();

            // An existing credential is returned unchanged, so the imported credential's other
            // fields are discarded in favour of the target's.
            if (matchedCredential != null)
            {
                context.WithinLogContext<SpaceGitCredential>($"Matched existing '{matchedCredential.Name}' ({matchedCredential.Id})");

                return new ImportedDocumentMapping<SpaceGitCredential, string>(importedGitCredentialDocument.OriginalId, matchedCredential);
            }

            // The space id is switched before Insert so that the new credential is stored in the
            // target space.
            importedCredential.ChangeSpaceId(context.SpaceId);
            Insert(importedCredential, context.QueryExecutor);

            context.WithinLogContext<SpaceGitCredential>($"Create new '{importedCredential.Name}' ({importedCredential.Id})");

            return new ImportedDocumentMapping<SpaceGitCredential, string>(importedGitCredentialDocument.OriginalId, importedCredential);
        }
    }
}
