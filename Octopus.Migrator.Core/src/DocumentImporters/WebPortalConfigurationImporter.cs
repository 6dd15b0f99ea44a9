/*
 * Imports web portal configuration documents using only the convention-based importer's default
 * conversion. Source keys are the plain source id in its source space, and destination keys are
 * the document Id.
 */
using Octopus.Core.WebPortal;
using Octopus.Diagnostics;
using Octopus.Migrator.Core.ImportProcess;
using FluentValidation;
using Octopus.Data.Model.Configuration;

namespace Octopus.Migrator.Core.DocumentImporters
{
    public class WebPortalConfigurationImporter : ConventionBasedImporter<WebPortalConfiguration>
    {
        public WebPortalConfigurationImporter(IValidator<WebPortalConfiguration> validator, ISystemLog systemLog) : base(systemLog, validator)
        {
        }

        public override string GetKeyForDestination(WebPortalConfiguration destination)
        {
            return destination.Id;
        }

        public override KeyAndOwner GetKeyForSource(ImportedDocument source, ImportContext context)
        {
            // The owner is left null because a web portal configuration document is not matched
            // under any owning document.
            return new KeyAndOwner()
            {
                Key = new IdentityKey(source.SourceSpaceId, source.SourceId),
                OwnerId = null
            };
        }

        protected override WebPortalConfiguration Convert(ImportedDocument source, ImportContext context, string destinationId,
            WebPortalConfiguration existing)
        {
            // No ids are remapped after the base conversion, so the converted document is returned
            // exactly as the base produced it.
            var destination = base.Convert(source, context, destinationId, existing);

            return destination;
        }
    }
}
