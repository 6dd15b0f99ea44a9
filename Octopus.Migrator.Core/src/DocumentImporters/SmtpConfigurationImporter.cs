/*
 * Imports the SMTP configuration document, matching source and destination by document id alone
 * rather than by content.
 */
using Octopus.Core.Model.Configuration;
using Octopus.Core.Model.Smtp;
using Octopus.Core.Validation;
using Octopus.Migrator.Core.ImportProcess;

namespace Octopus.Migrator.Core.DocumentImporters
{
    public class SmtpConfigurationImporter : ConventionBasedImporter<SmtpConfiguration>
    {
        public SmtpConfigurationImporter(IDocumentValidator<SmtpConfiguration> validator, Diagnostics.ISystemLog systemLog)
            : base(systemLog, validator)
        {
        }

        /// <summary>
        /// The destination id is compared against the source id that GetKeyForSource puts in its
        /// key, together with the source space.
        /// </summary>
        public override string GetKeyForDestination(SmtpConfiguration destination)
        {
            return destination.Id;
        }

        public override KeyAndOwner GetKeyForSource(ImportedDocument source, ImportContext context)
            => new KeyAndOwner { Key = new IdentityKey(source.SourceSpaceId, source.SourceId), OwnerId = null };
    }
}
