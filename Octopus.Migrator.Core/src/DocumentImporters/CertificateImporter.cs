/*
 * Imports certificates keyed by source space and source ID, remapping their environment, tenant
 * and tenant tag references through the identity map. When the certificate already exists at the
 * destination, its environment and tenant lists are rebuilt from the remapped source lists, and
 * entries that exist only at the destination are kept.
 */
using FluentValidation;
using Octopus.Core.Model;
using Octopus.Diagnostics;
using Octopus.Migrator.Core.ImportProcess;
using Octopus.Server.MessageContracts.Features.DeploymentEnvironments;
using Octopus.Server.MessageContracts.Features.Tenants;

namespace Octopus.Migrator.Core.DocumentImporters;

public class CertificateImporter : ConventionBasedImporter<Certificate>
{
    public CertificateImporter(IValidator<Certificate> validator, ISystemLog systemLog)
        : base(systemLog, validator) { }

    public override KeyAndOwner GetKeyForSource(ImportedDocument source, ImportContext context)
    {
        return new KeyAndOwner
        {
            Key = new(source.SourceSpaceId, source.SourceId), OwnerId = null
        };
    }

    public override string GetKeyForDestination(Certificate destination)
    {
        return destination.Id;
    }

    protected override Certificate Convert(ImportedDocument source, ImportContext context, string destinationId, Certificate? existing)
    {
        var converted = base.Convert(source, context, destinationId, existing);

        context.IdentityMap.RemapOptional<DeploymentEnvironmentId>(source.SourceSpaceId, converted.EnvironmentIds);
        context.IdentityMap.RemapOptional<TenantId>(source.SourceSpaceId, converted.TenantIds);
        context.IdentityMap.RemapOptional(source.SourceSpaceId, converted.TenantTags);

        if (existing != null)
        {
            // Entries the identity map does not know from the source are collected before
            // ReplaceAll and appended afterwards so they survive. For example, existing [E1, D9],
            // where only E1 came from the source, with converted [E5] yields [E5, D9].
            var destinationOnlyEnvs =
                existing.EnvironmentIds.Where(environmentId => !context.IdentityMap.ExistsInSource(environmentId.Value)).ToList();
            existing.EnvironmentIds.ReplaceAll(converted.EnvironmentIds);
            existing.EnvironmentIds.AddRange(destinationOnlyEnvs);

            var destinationOnlyTenants =
                existing.TenantIds.Where(tenantId => !context.IdentityMap.ExistsInSource(tenantId.Value)).ToList();
            existing.TenantIds.ReplaceAll(converted.TenantIds);
            existing.TenantIds.AddRange(destinationOnlyTenants);

            return existing;
        }

        return converted;
    }
}
