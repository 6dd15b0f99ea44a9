/*
 * Imports project channels, matching source and destination by channel name within the remapped
 * project ID, so a channel is found again at the destination even though its own ID differs.
 * Conversion remaps the project, the optional lifecycle and the tenant tags.
 */
using FluentValidation;
using Octopus.Core.Model.Projects;
using Octopus.Diagnostics;
using Octopus.Migrator.Core.ImportProcess;
using Octopus.Server.MessageContracts.Features.Projects;
using Octopus.Server.MessageContracts.Features.TagSets;

namespace Octopus.Migrator.Core.DocumentImporters;

public class ChannelImporter : ConventionBasedImporter<Channel>
{
    public ChannelImporter(IValidator<Channel> validator, ISystemLog systemLog)
        : base(systemLog, validator) { }

    public override KeyAndOwner GetKeyForSource(ImportedDocument source, ImportContext context)
    {
        var channel = source.Import<Channel>();
        // The project ID is remapped first so the source key uses destination project IDs, the
        // same form the destination key reads. For example, project P-1 remapped to P-7 with
        // channel Default gives Channel_P-7_Default.
        var keyDest = MakeKey(channel.Name, context.IdentityMap.Remap(source.SourceSpaceId, channel.ProjectId));

        return new KeyAndOwner
        {
            Key = new(source.SourceSpaceId, keyDest), OwnerId = null
        };
    }

    public override string GetKeyForDestination(Channel destination)
    {
        return MakeKey(destination.Name, destination.ProjectId);
    }

    string MakeKey(string channelName, ProjectId projectId)
        => $"Channel_{projectId}_{channelName}";

    protected override Channel Convert(ImportedDocument source, ImportContext context, string destinationId, Channel? existing)
    {
        var converted = base.Convert(source, context, destinationId, existing);

        converted.ProjectId = context.IdentityMap.Remap(source.SourceSpaceId, converted.ProjectId);
        converted.ChangeLifecycleId(context.IdentityMap.RemapOptional(source.SourceSpaceId, converted.LifecycleId));
        context.IdentityMap.RemapOptional(source.SourceSpaceId, converted.TenantTags);

        return converted;
    }
}
