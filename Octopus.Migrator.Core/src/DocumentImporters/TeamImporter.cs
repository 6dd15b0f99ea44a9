/*
 * Imports teams by taking their space, slug, name and description from the exported team model,
 * remapping the space ID with no source space scope. For configurable teams, external security
 * groups are replaced from the export and member user IDs are remapped. When the team already
 * exists in the destination, its current members are kept and source members added; a new team
 * gets only the remapped source members.
 */
using System;
using System.Linq;
using Octopus.Core.Model.Users;
using Octopus.Core.Validation;
using Octopus.Diagnostics;
using Octopus.Migrator.Core.ImportProcess;
using Octopus.Server.MessageContracts.Features.Spaces;
using Octopus.Server.MessageContracts.Features.Users;

using Octopus.Core.Model;
using Octopus.Core.Resources;

namespace Octopus.Migrator.Core.DocumentImporters;

public class TeamImporter : ConventionBasedImporter<Team>
{
    public TeamImporter(IDocumentValidator<Team> validator, ISystemLog systemLog) : base(systemLog, validator)
    {
    }

    protected override Team Convert(ImportedDocument source, ImportContext context, string destinationId, Team existing)
    {
        // An existing team is reused with the new ID instead of running base conversion.
        var destination = existing != null
            ? existing.WithId(destinationId)
            : base.Convert(source, context, destinationId, existing);

        UpdateFromSource(context, source, destination, existing != null);

        return destination;
    }
    
    static void UpdateFromSource(ImportContext context, ImportedDocument source, Team destination, bool includeOriginalMembers)
    {
        var teamExport = source.ImportExportModel<TeamExport>();
        
        destination.ChangeSpaceId(context.IdentityMap.RemapOptional<SpaceId>(null, teamExport.SpaceId));

        // Each property changes only when it differs from the export.
        if (teamExport.Slug != destination.Slug)
            destination.ChangeSlug(teamExport.Slug);
        if (teamExport.Name != destination.Name)
            destination.ChangeName(teamExport.Name);
        if (teamExport.Description != destination.Description)
            destination.ChangeDescription(teamExport.Description);

        // Teams that are not configurable stop here and keep their security groups and members.
        if (destination is not ConfigurableTeam configurableTeam) 
            return;

        var remappedSecurityGroups = teamExport.ExternalSecurityGroups.Select(e => new NamedReferenceItem(e.Id, e.DisplayName, e.DisplayIdAndName)).ToList();
        configurableTeam.ChangeExternalSecurityGroups(remappedSecurityGroups);

        // The Select is lazy, so IDs are remapped as the loop below adds them, after any clearing.
        var remappedManagedMemberUserIds = teamExport.MemberUserIds.Select(memberId => context.IdentityMap.Remap(source.SourceSpaceId, memberId));

        if (!includeOriginalMembers)
            configurableTeam.ChangeMembers(Array.Empty<UserId>());
        foreach (var remappedTeamId in remappedManagedMemberUserIds)
        {
            configurableTeam.AddTeamMember(remappedTeamId);
        }
    }
}
