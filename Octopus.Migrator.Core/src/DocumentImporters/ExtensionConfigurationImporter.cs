/*
 * Imports extension configurations keyed by their source id within the source space, with no
 * owner. Matches are always overwritten.
 */
using Octopus.Core.Migrator;

using Octopus.Core.Model.Extensions;
using Octopus.Core.Validation;
using Octopus.Diagnostics;
using Octopus.Migrator.Core.ImportProcess;

namespace Octopus.Migrator.Core.DocumentImporters
{
    public class ExtensionConfigurationImporter : ConventionBasedImporter<ExtensionConfiguration>
    {
        public ExtensionConfigurationImporter(IDocumentValidator<ExtensionConfiguration> validator, ISystemLog systemLog) : base(systemLog, validator)
        {
            ForceOverwrite = true; // we need to overwrite the plugin configurations, as they don't seem to get migrated on upgrade from Octopus 3
        }

        public override string GetKeyForDestination(ExtensionConfiguration destination)
        {
            // Destination documents are matched by their plain Id, the same value the source key
            // uses.
            return destination.Id;
        }

        public override KeyAndOwner GetKeyForSource(ImportedDocument source, ImportContext context)
        {
            return new KeyAndOwner
            {
                Key = new IdentityKey(source.SourceSpaceId, source.SourceId),
                OwnerId = null
            };
        }
    }
}
