/*
 * Imports community action templates using the default conventions, then remaps the template's
 * logo at system level for the source document.
 */
using FluentValidation;
using Octopus.Core.Model.Projects;
using Octopus.Diagnostics;
using Octopus.Migrator.Core.ImportProcess;

namespace Octopus.Migrator.Core.DocumentImporters;

public class CommunityActionTemplateImporter : ConventionBasedImporter<CommunityActionTemplate>
{
    public CommunityActionTemplateImporter(IValidator<CommunityActionTemplate> validator, ISystemLog systemLog)
        : base(systemLog, validator) { }

    protected override CommunityActionTemplate Convert(ImportedDocument source, ImportContext context, string destinationId, CommunityActionTemplate? existing)
    {
        var converted = base.Convert(source, context, destinationId, existing);

        converted.RemapLogo(context, this.SystemLevel, source.SourceId);

        return converted;
    }
}
