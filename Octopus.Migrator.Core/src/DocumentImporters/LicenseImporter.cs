/*
 * Imports the license as a single document: both source and destination are keyed by
 * License.CurrentId, so every imported license maps onto the one stored license.
 */
using Octopus.Core.Model.Installation;
using Octopus.Core.Validation;
using Octopus.Diagnostics;
using Octopus.Migrator.Core.ImportProcess;

namespace Octopus.Migrator.Core.DocumentImporters
{
    public class LicenseImporter : ConventionBasedImporter<License>
    {
        public LicenseImporter(IDocumentValidator<License> validator, ISystemLog systemLog) : base(systemLog, validator)
        {
        }

        public override string GetKeyForDestination(License destination)
            => License.CurrentId;

        public override KeyAndOwner GetKeyForSource(ImportedDocument source, ImportContext context)
            => new KeyAndOwner { Key = new IdentityKey(source.SourceSpaceId, License.CurrentId), OwnerId = null };

        protected override License Convert(ImportedDocument source, ImportContext context, string destinationId, License existing)
        {
            var converted = base.Convert(source, context, destinationId, existing);
            // An existing license is always kept, and the imported license is only logged in a
            // warning with its text. The imported license is used only when none exists yet.
            if (existing != null)
            {
                SystemLog.WarnFormat("Did not overwrite existing license. Imported license was\r\n{0}", converted.LicenseText);
                return existing;
            }

            return converted;
        }
    }
}
