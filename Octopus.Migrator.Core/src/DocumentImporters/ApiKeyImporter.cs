/*
 * Imports API key documents keyed by their source space and source ID. A key that already exists
 * at the destination is never replaced, and a newly converted key has its user ID remapped at
 * system level through the identity map.
 */
using FluentValidation;
using Octopus.Core.Model.Users;
using Octopus.Diagnostics;
using Octopus.Migrator.Core.ImportProcess;

namespace Octopus.Migrator.Core.DocumentImporters;

public class ApiKeyImporter : ConventionBasedImporter<ApiKey>
{
    public ApiKeyImporter(IValidator<ApiKey> validator, ISystemLog systemLog)
        : base(systemLog, validator) { }

    public override KeyAndOwner GetKeyForSource(ImportedDocument source, ImportContext context)
    {
        return new KeyAndOwner
        {
            Key = new(source.SourceSpaceId, source.SourceId), OwnerId = null
        };
    }

    public override string GetKeyForDestination(ApiKey destination)
    {
        return destination.Id;
    }

    protected override ApiKey Convert(ImportedDocument source, ImportContext context, string destinationId, ApiKey? existing)
    {
        // An existing destination key wins outright, so rerunning the import returns it unchanged
        // instead of a freshly converted copy.
        if (existing != null)
        {
            return existing;
        }

        var converted = base.Convert(source, context, destinationId, null);
        converted.ChangeUser(context.IdentityMap.Remap(this.SystemLevel, converted.UserId));
        return converted;
    }
}
