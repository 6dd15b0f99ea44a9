/*
 * Imports features configuration documents, keyed by their ids with no owning document.
 */
using Octopus.Core.Model.Features;
using Octopus.Core.Validation;
using Octopus.Diagnostics;
using Octopus.Migrator.Core.ImportProcess;

namespace Octopus.Migrator.Core.DocumentImporters
{
    public class FeaturesConfigurationImporter : ConventionBasedImporter<FeaturesConfiguration>
    {
        public FeaturesConfigurationImporter(
            IDocumentValidator<FeaturesConfiguration> validator,
            ISystemLog systemLog)
            : base(systemLog, validator)
        {
        }
        
        public override string GetKeyForDestination(FeaturesConfiguration destination)
            => destination.Id;
        
        /// <summary>
        /// The source key pairs the source space id with the source id and sets no owner, while the
        /// destination key is just the stored Id.
        /// </summary>
        public override KeyAndOwner GetKeyForSource(ImportedDocument source, ImportContext context)
            => new KeyAndOwner { Key = new IdentityKey(source.SourceSpaceId, source.SourceId), OwnerId = null };
    }
}
