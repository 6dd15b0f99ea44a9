/*
 * Converts a space through the base conventions, then remaps its logo using the new destination
 * space ID and the source ID.
 */
using Octopus.Core.Model.Spaces;
using Octopus.Core.Validation;
using Octopus.Diagnostics;
using Octopus.Migrator.Core.ImportProcess;
using Octopus.Server.MessageContracts.Features.Spaces;

namespace Octopus.Migrator.Core.DocumentImporters;

public class SpaceImporter : ConventionBasedImporter<Space>
{
    public SpaceImporter(IDocumentValidator<Space> validator, ISystemLog systemLog) : base(systemLog, validator)
    {
    }

    protected override Space Convert(ImportedDocument source, ImportContext context, string id, Space existing)
    {
        var destination = base.Convert(source, context, id, existing);
        destination.RemapLogo(context, destination.Id.ToSpaceId(), source.SourceId);
        return destination;
    }
}
