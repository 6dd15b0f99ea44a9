/*
 * Exports and imports certificate documents along with the environments, tenants and tenant tag
 * sets they reference. On export, the requested certificate ids are processed first, and then the
 * environment, tenant and tag ids of each newly processed certificate are passed to the related
 * document sources under a child breadcrumb. On import, each certificate's references are imported
 * first and its id collections are rewritten to the resulting ids. The certificate is then matched
 * by name against stored certificates. A match has the imported references merged into it and is
 * updated; otherwise the imported document is moved into the context's space and inserted, and
 * either way a mapping from the original id is returned.
 */
using System.Linq;
using Octopus.Core.Model;
using Octopus.Core.RelationalStorage;
using Octopus.ImportExport.Extensions;
using Octopus.Server.Extensibility.HostServices.Diagnostics;

namespace Octopus.ImportExport.DocumentSources
{
    /// <summary>
    /// Insert and Update used below are inherited from the base class, which is typed for
    /// certificates keyed by string ids.
    /// </summary>
    internal class CertificateDocumentSource : DocumentSourceBase<Certificate, string>
    {
        /// <summary>
        /// These related sources are used in both directions: export hands them referenced ids, and
        /// import uses their results to remap ids.
        /// </summary>
        readonly LifecycleAwareEnvironmentDocumentSource environmentDocumentSource;
        readonly TenantDocumentSource tenantDocumentSource;
        readonly TagSetDocumentSource tagSetDocumentSource;

        public CertificateDocumentSource(
            LifecycleAwareEnvironmentDocumentSource environmentDocumentSource, 
            TenantDocumentSource tenantDocumentSource,
            TagSetDocumentSource tagSetDocumentSource)
        {
            this.environmentDocumentSource = environmentDocumentSource;
            this.tenantDocumentSource = tenantDocumentSource;
            this.tagSetDocumentSource = tagSetDocumentSource;
        }

        /// <summary>
        /// References are followed only for certificates listed in NewlyProcessed, not for every id
        /// passed in.
        /// </summary>
        public void ProcessDocumentsForExport(ExportContext context, string[] ids, ImportExportBreadcrumb exportBreadcrumb)
        {
            var results = context.DocumentProcessor.Process<Certificate>(ids, certificate =>
            {
                context.WithinLogContext<Certificate>(($"Exported '{certificate.Name}'"));
            });
            
            context.WithinLogContext<Certificate>(taskLog =>
            {
                foreach (var certificateDocument in results.NewlyProcessed)
                {
                    exportBreadcrumb.WithinChildBreadcrumb<Certificate>(certificateDocument.Document.Name, breadcrumb =>
                    {
                        // Each ToArray call builds a separate array before the dependent source is
                        // called, so that source receives a fixed snapshot of the ids.
                        var environmentIds = certificateDocument.Document.EnvironmentIds.ToArray();
                        environmentDocumentSource.ProcessDocumentsForExport(context, environmentIds, breadcrumb);
                        
                        var tenantIds = certificateDocument.Document.TenantIds.ToArray();
                        tenantDocumentSource.ProcessDocumentsToExportByTenantIds(context, tenantIds, breadcrumb);
                        
                        // We need to freeze the tenant tags here, because if we enumerate it dirrectly things can go bang!
                        var tagIds = certificateDocument.Document.TenantTags.ToArray();
                        // Tag sets are exported without the child breadcrumb, unlike environments
                        // and tenants.
                        tagSetDocumentSource.ProcessDocumentsToExportByTagIds(context, tagIds);
                    }, taskLog);
                }
            });
        }

        public ImportProcessingResult<Certificate, string> ImportDocuments(
            ImportContext context,
            string[] ids,
            ImportExportBreadcrumb importBreadcrumb)
        {
            // Each certificate is imported inside the certificate log context, and its
            // ImportCertificate call is wrapped in a child breadcrumb built from the document; the
            // processor gathers the returned mappings into the result.
            return context.WithinLogContext<Certificate, ImportProcessingResult<Certificate, string>>(taskLog =>
            {
                return context.DocumentProcessor.Process<Certificate, string>(ids, importedCertificate =>
                {
                    return importBreadcrumb.WithinChildBreadcrumb(importedCertificate.Document, breadcrumb =>
                    {
                        return ImportCertificate(context, importedCertificate, breadcrumb);
                    }, taskLog);
                });
            });
        }

        ImportedDocumentMapping<Certificate, string> ImportCertificate(
            ImportContext context,
            ImportDocument<Certificate, string> importedCertificate,
            ImportExportBreadcrumb breadcrumb)
        {
            // References are imported before the certificate, so that RemapIds can translate
            // source ids into their target ids; ReplaceAll then rewrites the collection, for
            // example turning source environment A into the target environment it mapped to.
            var importedEnvironmentResult = environmentDocumentSource.ImportDocuments(context,
                importedCertificate.Document.EnvironmentIds.ToArray(), breadcrumb);
            importedCertificate.Document.EnvironmentIds.ReplaceAll(importedEnvironmentResult.RemapIds(importedCertificate.Document.EnvironmentIds));

            var tenantsResult = tenantDocumentSource.ImportDocuments(context, importedCertificate.Document.TenantIds.ToArray(), breadcrumb);
            importedCertificate.Document.TenantIds.ReplaceAll(tenantsResult.RemapIds(importedCertificate.Document.TenantIds));
            
            // We need to remap the tenant tags here, because if we enumerate it dirrectly things can go bang!
            // We need the remapped ids for any imported tags, as the source had local ids
            var tenantTagsResult = tagSetDocumentSource.ImportDocumentsByTagIds(context, importedCertificate.Document.TenantTags.ToArray(), breadcrumb);
            importedCertificate.Document.TenantTags.ReplaceAll(tenantTagsResult.RemapIds(importedCertificate.Document.TenantTags));

            // The match is made by Name alone, and the first result returned wins because no
            // ordering is applied.
            var existingCertificate = context.QueryExecutor.Query<Certificate>()
                .Where(l => l.Name == importedCertificate.Document.Name)
                .FirstOrDefault();

            // A matched certificate keeps its own content; the imported references are merged into
            // its three reference sets by union, so none of its existing links are removed.
            if (existingCertificate != null)
            {
                // Certificates are certificates, there is nothing we can change, but there may be environment ids we can update
                existingCertificate.EnvironmentIds.UnionWith(importedCertificate.Document.EnvironmentIds);
                existingCertificate.TenantIds.UnionWith(importedCertificate.Document.TenantIds);
                existingCertificate.TenantTags.UnionWith(importedCertificate.Document.TenantTags);
                
                Update(existingCertificate, context.QueryExecutor);
                context.WithinLogContext<Certificate>(($"Matched existing '{existingCertificate.Name}' ({existingCertificate.Id})"));
                // The mapping pairs the source id with the stored certificate, so later remapping
                // points to the existing record.
                return new ImportedDocumentMapping<Certificate, string>(importedCertificate.OriginalId, existingCertificate);
            }

            // Insert a new certificate
            var certificateToInsert = importedCertificate.Document;
            // The imported document object itself is inserted, after being moved to the target
            // space.
            certificateToInsert.ChangeSpaceId(context.SpaceId);
            Insert(certificateToInsert, context.QueryExecutor);

            context.WithinLogContext<Certificate>(($"Created new '{certificateToInsert.Name}' ({certificateToInsert.Id})"));
            // The mapping pairs the original id with the newly inserted certificate.
            return new ImportedDocumentMapping<Certificate, string>(importedCertificate.OriginalId, certificateToInsert);
        }
    }
}
