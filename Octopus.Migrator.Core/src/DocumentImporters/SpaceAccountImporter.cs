/*
 * Converts a space account and remaps its environment, tenant and tenant tag references into
 * destination IDs for the source space. On re-import the existing account is updated instead, so
 * environments and tenants that exist only in the destination are kept alongside those mapped from
 * the source.
 */
using System.Linq;
using Octopus.Core.Model.Accounts.Spaces;
using Octopus.Core.Validation;
using Octopus.Diagnostics;
using Octopus.Migrator.Core.ImportProcess;
using Octopus.Server.MessageContracts.Extensions;
using Octopus.Server.MessageContracts.Features.Spaces;

namespace Octopus.Migrator.Core.DocumentImporters;

public class SpaceAccountImporter : ConventionBasedImporter<SpaceAccount>
{
    public SpaceAccountImporter(IDocumentValidator<SpaceAccount> validator, ISystemLog systemLog) : base(systemLog, validator)
    {
    }

    protected override SpaceAccount Convert(ImportedDocument source, ImportContext context, string destinationId, SpaceAccount existing)
    {
        var sourceSpaceId = source.SourceSpaceId;
        var destination = base.Convert(source, context, destinationId, existing);
        // The reference collections are copies that RemapOptional rewrites; they are then written
        // back to destination.
        var environmentIds = destination.EnvironmentIds.ToReferenceCollection();
        var tenantIds = destination.TenantIds.ToReferenceCollection();
        var tenantTags = destination.TenantTags.ToReferenceCollection();

        context.IdentityMap.RemapOptional(sourceSpaceId, environmentIds);
        context.IdentityMap.RemapOptional(sourceSpaceId, tenantIds);
        context.IdentityMap.RemapOptional(sourceSpaceId, tenantTags);

        destination.ChangeEnvironmentIds(environmentIds);
        // Tenanted participation is kept as it is; only the tenant IDs and tags are replaced with
        // their remapped values.
        destination.ChangeTenantedDeploymentContext(destination.TenantedDeploymentParticipation,
            tenantIds.ToArray(),
            tenantTags.ToArray());

        if (existing != null)
        {
            // Keep environments and tenants in the destination that are not in the source.
            var reImportedRemoteEnvironments =
                existing.EnvironmentIds
                    .Where(environmentId => !context.IdentityMap.ExistsInSource(environmentId.Value));
            // ToHashSet removes duplicates where a destination ID was already in the existing
            // account.
            existing.ChangeEnvironmentIds(destination.EnvironmentIds.Concat(reImportedRemoteEnvironments).ToHashSet());

            var reImportedRemoteTenantIds =
                existing.TenantIds.Where(tenantId => !context.IdentityMap.ExistsInSource(tenantId.Value));
            existing.ChangeTenantIds(destination.TenantIds.Concat(reImportedRemoteTenantIds).ToHashSet());

            // Only the environment and tenant ID sets of existing are updated here; tenant tags
            // and other converted fields from destination are not copied onto it.
            return existing;
        }

        return destination;
    }
}
