/*
 * Imports project triggers, matching each to an existing destination trigger by a key made from
 * the trigger name and its destination project id. GetKeyForSource remaps the source project id
 * before building the key, while GetKeyForDestination uses the stored project id as is, so both
 * sides produce the same string for a match. Convert then remaps the project, the machine filter
 * environments and the runbook reference. It fails with a ControlledFailureException if the
 * project id is missing or cannot be remapped.
 */
using System.Linq;
using FluentValidation;
using Octopus.Core.Validation;
using Octopus.Migrator.Core.ImportProcess;
using Octopus.Shared;
using Octopus.Core.Model.Machines;
using Octopus.Core.Model.Projects.ProjectTrigger;
using Octopus.Core.Resources.Triggers;
using Octopus.Diagnostics;
using Octopus.Server.MessageContracts.Features.Spaces;
using Octopus.Server.MessageContracts.Features.Projects;


namespace Octopus.Migrator.Core.DocumentImporters
{
    public class ProjectTriggerImporter : ConventionBasedImporter<ProjectTrigger>
    {
        public ProjectTriggerImporter(IDocumentValidator<ProjectTrigger> validator, ISystemLog systemLog)
            : base(systemLog, validator)
        {
        }

        public override KeyAndOwner GetKeyForSource(ImportedDocument source, ImportContext context)
        {
            var destination = source.Import<ProjectTrigger>();
            // The key includes the project, so triggers with the same name in different projects
            // get distinct keys; OwnerId is left null.
            var key = MakeKey(destination.Name, context.IdentityMap.Remap(source.SourceSpaceId, destination.ProjectId)!);
            return new KeyAndOwner()
            {
                Key = new IdentityKey(source.SourceSpaceId, key),
                OwnerId = null
            };
        }

        public override string? GetKeyForDestination(ProjectTrigger destination)
        {
            return MakeKey(destination.Name, destination.ProjectId);
        }

        static string MakeKey(string name, ProjectId projectId)
        {
            return $"ProjectTrigger_{projectId}_{name}";
        }

        protected override ProjectTrigger Convert(ImportedDocument source, ImportContext context, string? destinationId, ProjectTrigger? existing)
        {
            var sourceSpaceId = source.SourceSpaceId;
            var destination = base.Convert(source, context, destinationId, existing);
            
            if (destination.ProjectId == null)
                throw new ControlledFailureException("Missing SOURCE ProjectId for " + source.SourceId);
            destination.ProjectId = context.IdentityMap.Remap(sourceSpaceId, destination.ProjectId) ?? throw new ControlledFailureException("Missing DESTINATION ProjectId for " + source.SourceId);

            RemapFilterMappings(context, sourceSpaceId, destination, existing);
            RemapActionMappings(context, sourceSpaceId, destination);

            return destination;
        }
        
        static void RemapFilterMappings(ImportContext context, SpaceId sourceSpaceId, ProjectTrigger destination, ProjectTrigger? existing)
        {
            // Only machine filters carry environment ids; other filter types stay as the base
            // conversion produced them.
            if (destination.Filter.FilterType != TriggerFilterType.Machine)
                return;

            var destinationFilter = (MachineFilter)destination.Filter;

            context.IdentityMap.RemapOptional(sourceSpaceId, destinationFilter.EnvironmentIds);

            // When updating, environments on the existing trigger that the identity map does not
            // know from the source are appended, so destination-only environments are kept
            // alongside the remapped ones. This also casts existing.Filter to MachineFilter.
            if (existing is not null)
            {
                var alreadyImportedEnvironments = ((MachineFilter)existing.Filter).EnvironmentIds.Where(environmentId => !context.IdentityMap.ExistsInSource(environmentId.Value));
                destinationFilter.EnvironmentIds.AddRange(alreadyImportedEnvironments);
            }
        }

        static void RemapActionMappings(ImportContext context, SpaceId sourceSpaceId, ProjectTrigger destination)
        {
            // Only run-runbook actions reference a runbook; other actions pass through unchanged.
            if (destination.Action is RunRunbookAction runRunbookAction)
            {
                runRunbookAction.ChangeRunbookId(context.IdentityMap.Remap(sourceSpaceId, runRunbookAction.RunbookId));
            }
        }
    }
}
