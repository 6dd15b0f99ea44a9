/*
 * Turns an imported tenant document into a destination tenant. The base conventional conversion
 * runs first, then every reference to another document is rewritten through the context's identity
 * map, using the document's source space: the logo, the project connections with their
 * environments, and the tenant tags. When the tenant already exists in the destination, its
 * connections to projects that never came from the source are kept.
 */
#nullable enable
using System.Linq;
using Newtonsoft.Json;
using Octopus.Core.Model.Tenants;
using Octopus.Diagnostics;
using Octopus.Migrator.Core.ImportProcess;
using Octopus.Server.MessageContracts.Extensions;
using Octopus.Server.MessageContracts.Features.Spaces;
using Octopus.Core.Validation;
using Octopus.Shared;

namespace Octopus.Migrator.Core.DocumentImporters
{
    public class TenantImporter : ConventionBasedImporter<Tenant>
    {
        public TenantImporter(IDocumentValidator<Tenant> validator, ISystemLog systemLog) : base(systemLog, validator)
        {
        }

        /// <summary>
        /// The remapping steps below read source-form ids from the converted tenant and replace
        /// them with destination ids.
        /// </summary>
        protected override Tenant Convert(ImportedDocument source, ImportContext context, string destinationId, Tenant? existing)
        {
            var sourceSpaceId = source.SourceSpaceId;
            var destination = base.Convert(source, context, destinationId, existing);
            destination.RemapLogo(context, source.SourceSpaceId, source.SourceId);

            RemapConnectedProjectsAndEnvironments(context, sourceSpaceId, destination, existing);
            RemapTags(context, sourceSpaceId, destination);

            return destination;
        }

        /// <summary>
        /// A connection survives only if its project id maps to a destination id. For example,
        /// {P1:[E1,E2], P9:[E3]}, where only P1 maps (to P101), becomes {P101:[E1,E2 remapped]}.
        /// </summary>
        static void RemapConnectedProjectsAndEnvironments(ImportContext context,
                                                      SpaceId sourceSpaceId,
                                                      Tenant destination,
                                                      Tenant? existing)
        {
            // Find any ids that are in the source tenant's list of connected projects, and
            // add them to the destination list (but reuse existing connections if in the destination set)
            var connectedProjects = destination.GetProjectEnvironments()
                                               .Where(connection => context.IdentityMap.RemapOptional(sourceSpaceId, connection.Key) != null)
                                               .Select(connection =>
                                                {
                                                    var projectEnvironments = connection.Value.ToReferenceCollection();
                                                    // The result is not assigned, so the collection
                                                    // itself carries the remapped environment ids into
                                                    // the dictionary.
                                                    context.IdentityMap.RemapOptional(sourceSpaceId, projectEnvironments);

                                                    // The Where clause already ensured this remap is
                                                    // non-null, so it can be a dictionary key. If two
                                                    // source projects map to the same destination
                                                    // project, ToDictionary throws on the duplicate key.
                                                    return new
                                                    {
                                                        DestinationProjectId = context.IdentityMap.RemapOptional(sourceSpaceId, connection.Key),
                                                        DestinationEnvironmentIds = projectEnvironments
                                                    };
                                                })
                                               .ToDictionary(x => x.DestinationProjectId,
                                                x => x.DestinationEnvironmentIds);
            // This replaces the whole connection set. Connections taken from the existing tenant
            // are restored below only for projects unknown to the source that are not already
            // connected.
            destination.ChangeProjectEnvironments(connectedProjects);

            // connect any projects that aren't in the source
            if (existing != null)
                foreach (var (projectId, envIds) in existing.ProjectEnvironments)
                    if (!context.IdentityMap.ExistsInSource(projectId.Value)
                        && !destination.IsConnected(projectId))
                        destination.ConnectProject(projectId, envIds);
        }

        static void RemapTags(ImportContext context,
                              SpaceId sourceSpaceId,
                              Tenant destination)
        {
            // The tags are copied into a list, which RemapOptional rewrites before it is stored
            // back.
            var tags = destination.GetTenantTags().ToList();
            context.IdentityMap.RemapOptional(sourceSpaceId, tags);

            destination.ChangeTenantTags(tags);
        }
    }
}
