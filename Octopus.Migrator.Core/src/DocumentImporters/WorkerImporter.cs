/*
 * Imports workers by first converting each source document through the base importer and then
 * rewriting its references into destination ids. The machine policy id is remapped, and an empty
 * result is replaced with a fixed default policy. Worker pool ids are remapped as well. When a
 * matching worker already exists in the destination, its pools that have no identity in the import
 * source are appended to the result.
 */
using Octopus.Core.Model.Machines.Workers;
using Octopus.Core.Validation;
using Octopus.Diagnostics;
using Octopus.Migrator.Core.ImportProcess;
using System.Linq;

namespace Octopus.Migrator.Core.DocumentImporters
{
    public class WorkerImporter : ConventionBasedImporter<Worker>
    {
        public WorkerImporter(IDocumentValidator<Worker> validator, ISystemLog systemLog)
            : base(systemLog, validator)
        {
        }

        protected override Worker Convert(ImportedDocument source, ImportContext context, string destinationId, Worker existing)
        {
            var sourceSpaceId = source.SourceSpaceId;
            var destination = base.Convert(source, context, destinationId, existing);
            // The remap runs before the default is applied. This means the default policy id is
            // written as a destination id and is never looked up in the identity map.
            destination.ChangeMachinePolicy(context.IdentityMap.Remap(sourceSpaceId, destination.MachinePolicyId));

            // Runs when the policy id is null or empty after remapping, and sets the fixed default
            // policy id.
            SetMissingMachinePolicyToDefault(destination);
            
            RemapWorkerPoolMappings(context, sourceSpaceId, destination, existing);

            return destination;
        }

        private static void RemapWorkerPoolMappings(
            ImportContext context, 
            Server.MessageContracts.Features.Spaces.SpaceId sourceSpaceId, 
            Worker destination, 
            Worker existing)
        {
            context.IdentityMap.Remap(sourceSpaceId, destination.WorkerPoolIds);
            // With no existing worker, the destination keeps only its remapped source pools.
            if (existing is not null)
            {
                // Keep the existing worker pools that are not part of the import source
                var unmappedWorkerPools = existing.WorkerPoolIds
                    .Where(poolId => !context.IdentityMap.ExistsInSource(poolId.Value));
                
                destination.ChangeWorkerPoolIds(destination.WorkerPoolIds.Concat(unmappedWorkerPools).ToArray());	
            }
        }

        private static void SetMissingMachinePolicyToDefault(Worker destination)
        {
            if (string.IsNullOrEmpty(destination.MachinePolicyId))
            {
                destination.ChangeMachinePolicy("MachinePolicies-1");
            }
        }
    }
}
