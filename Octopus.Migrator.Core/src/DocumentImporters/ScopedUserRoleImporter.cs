/*
 * Imports scoped user roles keyed by their source id with no owner, and leaves any role already
 * present at the destination unchanged. For a new role, the team, the user role and every project
 * group, project, environment and tenant scope entry are remapped into the destination space
 * through the identity map.
 */
using System.Linq;
using Octopus.Core.Model.Projects;
using Octopus.Core.Model.Users;
using Octopus.Core.Validation;
using Octopus.Migrator.Core.ImportProcess;
using Octopus.Server.MessageContracts.Features.Spaces;
using Octopus.Server.MessageContracts.Features.Teams;

namespace Octopus.Migrator.Core.DocumentImporters
{
    // ReSharper disable once UnusedType.Global
    public class ScopedUserRoleImporter : ConventionBasedImporter<ScopedUserRole>
    {
        public ScopedUserRoleImporter(IDocumentValidator<ScopedUserRole> validator, Diagnostics.ISystemLog systemLog)
            : base(systemLog, validator)
        {
        }

        public override KeyAndOwner? GetKeyForSource(ImportedDocument source, ImportContext context)
            => new KeyAndOwner { Key = new IdentityKey(source.SourceSpaceId, source.SourceId), OwnerId = null };

        protected override ScopedUserRole Convert(ImportedDocument source, ImportContext context, string destinationId, ScopedUserRole existing)
        {
            // A matched role is returned untouched, so none of the remapping below runs for it.
            if (existing != null)
                return existing;

            var sourceSpaceId = source.SourceSpaceId;
            var value = base.Convert(source, context, destinationId, null);
            // Space managers teams are not looked up by their own id; instead the destination
            // space for the source space is found and the team id is rebuilt from it.
            if (value.TeamId.StartsWith(Octopus.Core.Model.Users.Team.SpaceManagersTeamIdPrefix))
            {
                // Remaps the source space id with no enclosing space to get the destination space
                // id.
                var spaceManagerTeamId = context.IdentityMap.Remap((SpaceId?)null, sourceSpaceId);
                value.ChangeTeam((Octopus.Core.Model.Users.Team.SpaceManagersTeamIdFor(spaceManagerTeamId)).ToTeamId());
            }
            else
            {
                value.ChangeTeam(context.IdentityMap.Remap(sourceSpaceId, value.TeamId).ToTeamId());
            }

            // The user role uses Remap rather than RemapOptional, unlike the scope entries below.
            value.ChangeUserRole(context.IdentityMap.Remap(sourceSpaceId, value.UserRoleId));
            value.ChangeProjectGroupsInScope(
                value.ProjectGroupsInScope
                    .Select(x => context.IdentityMap.RemapOptional(sourceSpaceId, x.ProjectGroupId).ToProjectGroupId()));
            value.ChangeProjectsInScope(
                value.ProjectsInScope.Select(x => context.IdentityMap.RemapOptional(sourceSpaceId, x.ProjectId)));
            value.ChangeDeploymentEnvironmentsInScope(value.DeploymentEnvironmentsInScope.Select(x => context.IdentityMap.RemapOptional(sourceSpaceId, x.DeploymentEnvironmentId)));
            value.ChangeTenantsInScope(value.TenantsInScope.Select(x => context.IdentityMap.RemapOptional(sourceSpaceId, x.TenantId)));
            return value;
        }
    }
}
