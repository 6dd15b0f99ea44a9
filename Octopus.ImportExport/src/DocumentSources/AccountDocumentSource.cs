/*
 * Exports and imports accounts together with the environments, tenants and tag sets they
 * reference, passing each kind to its own document source. Export runs the requested account IDs
 * through the document processor, then, inside one log block, follows the references of each newly
 * processed account under a child breadcrumb. Import runs ImportAccount per document. That method
 * imports the referenced documents first so their target IDs can replace the account's own. It
 * then merges the account into an existing one found by slug or name, or inserts it into the
 * target space, and returns a mapping from original ID to stored account.
 */
using System.Linq;
using Octopus.Core.Model;
using Octopus.Core.Model.Environments;
using Octopus.Core.Model.Environments.Accounts;
using Octopus.Core.Model.Tenants;
using Octopus.Core.Model.TagSets;
using Octopus.Core.Persistence.Git;
using Octopus.Server.Extensibility.HostServices;
using Octopus.Server.Extensibility.HostServices.Diagnostics;
using Octopus.Server.Extensibility.Sashimi.Server.Contracts.Accounts;
using Octopus.Server.MessageContracts.Features.DeploymentEnvironments;
using Octopus.Server.MessageContracts.Features.Tenants;
using Octopus.Shared;
using Octopus.Shared.Startup;

namespace Octopus.ImportExport.DocumentSources
{
    class AccountDocumentSource : DocumentSourceBase<Account, string>
    {
        /// <summary>
        /// The three sources are always used in the same order on export and import: environments,
        /// then tenants, then tag sets.
        /// </summary>
        private readonly EnvironmentDocumentSource environmentDocumentSource;
        private readonly TenantDocumentSource tenantDocumentSource;
        private readonly TagSetDocumentSource tagSetDocumentSource;

        public AccountDocumentSource(
            EnvironmentDocumentSource environmentDocumentSource,
            TenantDocumentSource tenantDocumentSource,
            TagSetDocumentSource tagSetDocumentSource)
        {
            this.environmentDocumentSource = environmentDocumentSource;
            this.tenantDocumentSource = tenantDocumentSource;
            this.tagSetDocumentSource = tagSetDocumentSource;
        }

        public void ProcessDocumentsForExport(
            ExportContext context,
            string[] accountIds,
            ImportExportBreadcrumb exportBreadcrumb)
        {
            // The per-account callback only logs; following references happens afterwards, over
            // results.NewlyProcessed.
            var results = context.DocumentProcessor.Process<Account>(
                accountIds,
                account =>
                {
                    context.WithinLogContext<Account>($"Exported '{account.Name}'");
                });

            context.WithinLogContext<Account>(taskLog =>
            {
                // Only accounts in NewlyProcessed have their references followed here, each in a
                // breadcrumb named after the account and with its own logging block.
                foreach (var accountDocument in results.NewlyProcessed)
                    exportBreadcrumb.WithinChildBreadcrumb<Account>(accountDocument.Document.Name,
                        breadcrumb =>
                        {
                            environmentDocumentSource.ProcessDocumentsForExport(context,
                                accountDocument.Document.EnvironmentIds.ToArray());

                            // Only the tenant source receives the breadcrumb, so tenant exports
                            // nest under this account's breadcrumb while environments and tag sets
                            // are exported without it.
                            tenantDocumentSource.ProcessDocumentsToExportByTenantIds(context,
                                accountDocument.Document.TenantIds.ToArray(), breadcrumb);

                            // TenantTags holds tag IDs, so it goes to the tag-based entry point
                            // rather than one taking tag set IDs.
                            tagSetDocumentSource.ProcessDocumentsToExportByTagIds(context,
                                accountDocument.Document.TenantTags.ToArray());
                        },
                        taskLog,
                        LoggingBlockOwnership.HasOwnBlock);
            });
        }

        public ImportProcessingResult<Account, string> ImportDocuments(
            ImportContext context,
            string[] accountIds,
            ImportExportBreadcrumb importBreadcrumb)
        {
            return context.WithinLogContext<Account, ImportProcessingResult<Account, string>>(taskLog =>
            {
                // Each document is imported inside a child breadcrumb built from the document
                // itself, and the mapping ImportAccount returns becomes part of the aggregated
                // result.
                var mappingResult = context.DocumentProcessor.Process<Account, string>(
                    accountIds,
                    importedAccountDocument => importBreadcrumb.WithinChildBreadcrumb(importedAccountDocument.Document,
                        breadcrumb => ImportAccount(context, importedAccountDocument, breadcrumb),
                        taskLog,
                        LoggingBlockOwnership.HasOwnBlock));

                return mappingResult;
            });
        }

        ImportedDocumentMapping<Account, string> ImportAccount(
            ImportContext context,
            ImportDocument<Account, string> importedAccountDocument,
            ImportExportBreadcrumb breadcrumb)
        {
            // The imported document is changed in place: its reference sets are overwritten with
            // target IDs before it is matched or inserted, so whichever path follows already sees
            // remapped IDs.
            var account = importedAccountDocument.Document;

            // Environments
            var environmentsImportResult = environmentDocumentSource.ImportDocuments(
                context,
                account.EnvironmentIds.ToArray(),
                breadcrumb);
            // ReplaceAll swaps the whole environment set for what RemapIds returns for the current
            // IDs, using the result of importing those same environments just above.
            account.EnvironmentIds.ReplaceAll(environmentsImportResult.RemapIds(account.EnvironmentIds));

            // Tenants
            var tenantsImportResult = tenantDocumentSource.ImportDocuments(
                context,
                account.TenantIds.ToArray(),
                breadcrumb);
            account.TenantIds.ReplaceAll(tenantsImportResult.RemapIds(account.TenantIds));

            // Tags
            var tagsImportResult = tagSetDocumentSource.ImportDocumentsByTagIds(
                context,
                account.TenantTags.ToArray(),
                breadcrumb);
            account.TenantTags.ReplaceAll(tagsImportResult.RemapIds(account.TenantTags));

            // A match by slug or name decides between merging into the existing account and
            // inserting a new one.
            var existingAccount = context.QueryExecutor.GetBySlugOrName<Account>(account.Slug, account.Name);

            if (existingAccount != null)
            {
                // A type clash aborts the whole import through a ControlledFailureException
                // subclass instead of merging into an account of another kind.
                if (existingAccount.Details.AccountType != account.Details.AccountType)
                    throw new AccountTypeMismatchException(account.Name, account.Details.AccountType, existingAccount.Details.AccountType);

                // Add environments from the imported account to the existing account to avoid losing environments after the import
                if (account.EnvironmentIds.Count > 0)
                    existingAccount.EnvironmentIds.UnionWith(account.EnvironmentIds);

                // Add tenants from the imported account to the existing account to avoid losing tenants after the import
                if (account.TenantIds.Count > 0)
                    existingAccount.TenantIds.UnionWith(account.TenantIds);

                // Add tenant tags from the imported account to the existing account to avoid losing tenant tags after the import
                if (account.TenantTags.Count > 0)
                    existingAccount.TenantTags.UnionWith(account.TenantTags);

                // Only the three reference sets are merged, as set unions where duplicates
                // collapse (existing {E1} plus imported {E1, E2} gives {E1, E2}); other imported
                // fields such as Details are not copied before this update.
                Update(existingAccount, context.QueryExecutor);

                context.WithinLogContext<Account>($"Matched existing '{existingAccount.Name}' (Id: {existingAccount.Id}, Slug: {existingAccount.Slug})");
                // The mapping points the original ID at the existing account, so anything
                // referencing the imported account is remapped to the existing account's ID.
                return new ImportedDocumentMapping<Account, string>(importedAccountDocument.OriginalId, existingAccount);
            }

            // The space ID is set before Insert so the new account is stored in the target space.
            account.ChangeSpaceId(context.SpaceId);
            Insert(account, context.QueryExecutor);
            context.WithinLogContext<Account>($"Created new '{account.Name}' ({account.Id})");
            return new ImportedDocumentMapping<Account, string>(importedAccountDocument.OriginalId, account);
        }

        /// <summary>
        /// Thrown when the slug or name match finds an account of a different type; the message
        /// names both types and the clashing name.
        /// </summary>
        private class AccountTypeMismatchException : ControlledFailureException
        {
            public AccountTypeMismatchException(string clashingName, AccountType importedType, AccountType existingType)
            : base($"The account '{clashingName}' ({importedType}) could not imported because an existing account of a different type ({existingType}) has the same name. Please rename one of them and try again")
            {
            }
        }
    }
}
