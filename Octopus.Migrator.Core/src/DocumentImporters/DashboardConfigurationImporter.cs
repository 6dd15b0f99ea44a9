/*
 * Imports dashboard configurations. Sources whose ID starts with "DashboardConfiguration-" are
 * keyed by that ID, and Convert then returns null for them, so they are neither inserted nor
 * updated. Other sources use the base name key and conversion. Their user ID is then remapped to
 * the destination, and their included environments, projects and tenant tags are passed to
 * RemapOptional with the source space.
 */
using FluentValidation;
using Octopus.Core.Model;
using Octopus.Core.Model.Dashboards;
using Octopus.Diagnostics;
using Octopus.Migrator.Core.ImportProcess;

namespace Octopus.Migrator.Core.DocumentImporters
{
    public class DashboardConfigurationImporter : ConventionBasedImporter<DashboardConfiguration>
    {
        public DashboardConfigurationImporter(IValidator<DashboardConfiguration> validator, ISystemLog systemLog)
            : base(systemLog, validator)
        {
        }

        public override KeyAndOwner GetKeyForSource(ImportedDocument source, ImportContext context)
        {
            if (source.SourceId.StartsWith("DashboardConfiguration-"))
            {
                return new KeyAndOwner
                {
                    Key = new IdentityKey(source.SourceSpaceId, source.SourceId),
                    OwnerId = null
                };
            }

            return base.GetKeyForSource(source, context);
        }

        protected override DashboardConfiguration Convert(ImportedDocument source, ImportContext context,
            string destinationId, DashboardConfiguration existing)
        {
            // Returning null makes the base importer skip the write, and Import then logs the
            // document as not imported.
            if (source.SourceId.StartsWith("DashboardConfiguration-"))
            {
                return null;
            }

            var destination = base.Convert(source, context, destinationId, existing);

            // Remap is used for the user ID instead of RemapOrLogWarning, so its failures are not
            // counted here.
            var userId = context.IdentityMap.Remap(source.SourceSpaceId, destination.UserId);
            destination.WithPropertyValue(d => d.UserId, userId);

            context.IdentityMap.RemapOptional(source.SourceSpaceId, destination.IncludedEnvironmentIds);
            context.IdentityMap.RemapOptional(source.SourceSpaceId, destination.IncludedProjectIds);
            context.IdentityMap.RemapOptional(source.SourceSpaceId, destination.TenantTags);

            return destination;
        }
    }
}
