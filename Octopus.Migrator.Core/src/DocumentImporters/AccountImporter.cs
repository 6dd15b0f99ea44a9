/*
 * Converts an imported account into the destination account, passing its environment IDs, tenant
 * IDs and tenant tags through the context's identity map for the source space. When the
 * destination already holds the account, that existing object is updated in place and returned
 * instead of the converted one.
 */
using System.Linq;
using Octopus.Core.Model.Environments.Accounts;
using Octopus.Diagnostics;
using Octopus.Migrator.Core.ImportProcess;
using Octopus.Core.Validation;

namespace Octopus.Migrator.Core.DocumentImporters
{
    public class AccountImporter : ConventionBasedImporter<Account>
    {
        public AccountImporter(IDocumentValidator<Account> validator, ISystemLog systemLog) : base(systemLog, validator)
        {
        }

        protected override Account Convert(ImportedDocument source, ImportContext context, string destinationId, Account existing)
        {
            var sourceSpaceId = source.SourceSpaceId;
            var primary = base.Convert(source, context, destinationId, existing);

            context.IdentityMap.RemapOptional(sourceSpaceId, primary.EnvironmentIds);
            context.IdentityMap.RemapOptional(sourceSpaceId, primary.TenantIds);
            context.IdentityMap.RemapOptional(sourceSpaceId, primary.TenantTags);

            // For an existing account, the converted IDs come first, and any ID already on the
            // destination that the identity map does not report as existing in the source is kept
            // after them. Example: existing [E1, E9] with only E9 unknown to the source, and
            // converted [E2], gives [E2, E9].
            if (existing != null)
            {
                // ToList captures the kept IDs before ReplaceAll changes the collection that the
                // lazy Where reads from.
                var destinationEnvironmentIdsNotExistingInSource =
                    existing.EnvironmentIds.Where(environmentId => !context.IdentityMap.ExistsInSource(environmentId.Value)).ToList();
                existing.EnvironmentIds.ReplaceAll(primary.EnvironmentIds);
                existing.EnvironmentIds.AddRange(destinationEnvironmentIdsNotExistingInSource);

                var destinationTenantIdsNotExistingInSource =
                    existing.TenantIds.Where(tenantId => !context.IdentityMap.ExistsInSource(tenantId.Value)).ToList();
                existing.TenantIds.ReplaceAll(primary.TenantIds);
                existing.TenantIds.AddRange(destinationTenantIdsNotExistingInSource);

                return existing;
            }

            return primary;
        }
    }
}
