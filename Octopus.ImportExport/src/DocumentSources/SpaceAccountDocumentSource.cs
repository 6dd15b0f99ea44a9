/*
 * Moves space-scoped accounts together with the environments, tenants and tenant tags they are
 * scoped to. Export processes the requested accounts and then, only for those newly processed,
 * exports each one's environments, tenants and tag sets through the injected sources. Import
 * handles each account inside its own breadcrumb. It first imports the referenced environments,
 * tenants and tag sets so their ids can be remapped, then looks for an existing account with the
 * same slug or name. A match of the same type takes on the imported scoping and is reused; with no
 * match, the imported account is inserted into the target space.
 */
using System.Linq;
using Octopus.Core.Model.Accounts.Spaces;
using Octopus.Core.Persistence.Git;
using Octopus.Diagnostics;
using Octopus.ImportExport.DocumentSources;
using Octopus.Server.Extensibility.HostServices.Diagnostics;
using Octopus.Shared;

namespace Octopus.ImportExport.DocumentSources
{
    class SpaceAccountDocumentSource : DocumentSourceBase<SpaceAccount, string>
    {
        readonly LifecycleAwareEnvironmentDocumentSource environmentDocumentSource;
        readonly TenantDocumentSource tenantDocumentSource;
        readonly TagSetDocumentSource tagSetDocumentSource;

        public SpaceAccountDocumentSource(LifecycleAwareEnvironmentDocumentSource environmentDocumentSource, TenantDocumentSource tenantDocumentSource, TagSetDocumentSource tagSetDocumentSource)
        {
            this.environmentDocumentSource = environmentDocumentSource;
            this.tenantDocumentSource = tenantDocumentSource;
            this.tagSetDocumentSource = tagSetDocumentSource;
        }

        public void ProcessDocumentsForExport(ExportContext context, string[] accountIds, ImportExportBreadcrumb exportBreadcrumb)
        {
            // Only results.NewlyProcessed is walked below, so dependency export runs only for
            // accounts first handled by this call.
            var results = context.DocumentProcessor.Process<SpaceAccount>(
                accountIds,
                account => context.WithinLogContext<SpaceAccount>($"Exported '{account.Name}'"));

            context.WithinLogContext<SpaceAccount>(taskLog =>
            {
                foreach (var accountDocument in results.NewlyProcessed)
                {
                    // Each account gets a child breadcrumb named after it, and the three
                    // dependency exports run inside it under the shared task log.
                    exportBreadcrumb.WithinChildBreadcrumb<SpaceAccount>(accountDocument.Document.Name, (breadcrumb) =>
                    {
                        environmentDocumentSource.ProcessDocumentsForExport(context, accountDocument.Document.EnvironmentIds.ToArray(), exportBreadcrumb);
                        tenantDocumentSource.ProcessDocumentsToExportByTenantIds(context, accountDocument.Document.TenantIds.ToArray(), breadcrumb);
                        tagSetDocumentSource.ProcessDocumentsToExportByTagIds(context, accountDocument.Document.TenantTags.ToArray());
                    }, taskLog);
                }
            });
        }

        /// <summary>
        /// Returns the processor's result for all accountIds. Each id is imported through
        /// ImportAccount inside a child breadcrumb for that account.
        /// </summary>
        public ImportProcessingResult<SpaceAccount, string> ImportDocuments(ImportContext context, string[] accountIds, ImportExportBreadcrumb importBreadcrumb)
        {
            // We must import environments before we can import accounts
            // because the accounts must be associated with the correct environments
            // in the target space
            return context.WithinLogContext<SpaceAccount, ImportProcessingResult<SpaceAccount, string>>(taskLog =>
                context.DocumentProcessor.Process<SpaceAccount, string>(
                    accountIds,
                    importedAccountDocument => importBreadcrumb.WithinChildBreadcrumb(
                        importedAccountDocument.Document,
                        (breadcrumb) => ImportAccount(context, importedAccountDocument, breadcrumb), taskLog)));
        }

        ImportedDocumentMapping<SpaceAccount, string> ImportAccount(ImportContext context, ImportDocument<SpaceAccount, string> importedAccountDocument, ImportExportBreadcrumb breadcrumb)
        {
            var importedAccount = importedAccountDocument.Document;

            // The environment ids on the imported document are overwritten with their target ids
            // right away, because both branches below read importedAccount.EnvironmentIds.
            var importedEnvironments = environmentDocumentSource.ImportDocuments(context, importedAccount.EnvironmentIds.ToArray(), breadcrumb);
            importedAccount.ChangeEnvironmentIds(importedEnvironments.RemapIds(importedAccount.EnvironmentIds));

            var importedTenants = tenantDocumentSource.ImportDocuments(context, importedAccount.TenantIds.ToArray(), breadcrumb);
            // Tenant ids and tag ids are remapped into locals only. The document keeps its source
            // ids until one of the branches below applies these locals.
            var remappedTenantIds = importedTenants.RemapIds(importedAccount.TenantIds);

            var importedTagSets = tagSetDocumentSource.ImportDocumentsByTagIds(context, importedAccount.TenantTags.ToArray(), breadcrumb);
            var remappedTenantTagIds = importedTagSets.RemapIds(importedAccount.TenantTags);

            // Looks up the target by slug or by name. A hit reuses that account instead of
            // creating a second one.
            var matchedOriginalResource = context.QueryExecutor.GetBySlugOrName<SpaceAccount>(importedAccount.Slug, importedAccount.Name);

            if (matchedOriginalResource != null)
            {
                // A matching account of another AccountType cannot be reused, so the import stops
                // with a controlled failure that names both types.
                if (matchedOriginalResource.Details.AccountType != importedAccount.Details.AccountType)
                {
                    throw new AccountTypeMismatchException(importedAccount.Name, importedAccount.Details.AccountType, matchedOriginalResource.Details.AccountType);
                }

                // Environment scopes are merged through ToHashSet. For example, existing {E1, E2}
                // plus imported {E2, E3} gives {E1, E2, E3}.
                matchedOriginalResource.ChangeEnvironmentIds(matchedOriginalResource.EnvironmentIds.Concat(importedAccount.EnvironmentIds).ToHashSet());
                // The existing account keeps its own TenantedDeploymentParticipation. Only the
                // remapped tenant ids and tag ids are appended to its current lists.
                matchedOriginalResource.ChangeTenantedDeploymentContext(matchedOriginalResource.TenantedDeploymentParticipation, matchedOriginalResource.TenantIds.Concat(remappedTenantIds).ToArray(), matchedOriginalResource.TenantTags.Concat(remappedTenantTagIds).ToArray());

                Update(matchedOriginalResource, context.QueryExecutor);

                context.WithinLogContext<SpaceAccount>($"Matched existing '{matchedOriginalResource.Name}' (Id: {matchedOriginalResource.Id}, Slug: {matchedOriginalResource.Slug})");

                // Mapping to the existing account makes later references to the source id resolve
                // to that account.
                return new ImportedDocumentMapping<SpaceAccount, string>(importedAccountDocument.OriginalId, matchedOriginalResource);
            }

            // A new account is moved into the target space and given the remapped tenants and
            // tags, keeping its exported participation, before it is inserted.
            importedAccount.ChangeSpaceId(context.SpaceId);
            importedAccount.ChangeTenantedDeploymentContext(importedAccount.TenantedDeploymentParticipation, remappedTenantIds, remappedTenantTagIds);
            Insert(importedAccount, context.QueryExecutor);

            context.WithinLogContext<SpaceAccount>($"Created new '{importedAccount.Name}' ({importedAccount.Id})");

            return new ImportedDocumentMapping<SpaceAccount, string>(importedAccountDocument.OriginalId, importedAccount);
        }

        /// <summary>
        /// Thrown only when a slug or name match has a different AccountType. The message names the
        /// account and both types.
        /// </summary>
        class AccountTypeMismatchException : ControlledFailureException
        {
            public AccountTypeMismatchException(string clashingName, Server.Extensibility.Sashimi.Server.Contracts.Accounts.AccountType importedType, Server.Extensibility.Sashimi.Server.Contracts.Accounts.AccountType existingType)
                : base($"The account '{clashingName}' ({importedType}) could not imported because an existing account of a different type ({existingType}) has the same name. Please rename one of them and try again")
            {
            }
        }
    }
}
