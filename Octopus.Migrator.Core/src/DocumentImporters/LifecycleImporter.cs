/*
 * Imports lifecycles and rewrites the deployment targets listed on each phase from source ids to
 * destination ids through the shared identity map.
 */
using Octopus.Core.Model.Lifecycles;
using Octopus.Core.Validation;
using Octopus.Diagnostics;
using Octopus.Migrator.Core.ImportProcess;

namespace Octopus.Migrator.Core.DocumentImporters
{
    public class LifecycleImporter : ConventionBasedImporter<Lifecycle>
    {
        public LifecycleImporter(IDocumentValidator<Lifecycle> validator, ISystemLog systemLog) : base(systemLog, validator)
        {
        }

        protected override Lifecycle Convert(ImportedDocument source, ImportContext context, string destinationId, Lifecycle existing)
        {
            var lifecycle = base.Convert(source, context, destinationId, existing);

            // Both the automatic and the optional target lists are remapped against the source
            // space; a lifecycle with no phases passes through unchanged.
            foreach (var phase in lifecycle.Phases)
            {
                context.IdentityMap.Remap(source.SourceSpaceId, phase.AutomaticDeploymentTargets);
                context.IdentityMap.Remap(source.SourceSpaceId, phase.OptionalDeploymentTargets);
            }

            return lifecycle;
        }
    }
}
