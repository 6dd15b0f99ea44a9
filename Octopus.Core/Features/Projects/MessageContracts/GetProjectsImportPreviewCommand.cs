using Octopus.Core.Resources;
using Octopus.Server.MessageContracts;
using Octopus.Server.MessageContracts.Features.Spaces;

namespace Octopus.Core.Features.Projects.MessageContracts;

/// <summary>Reads the manifest of an import archive with its password, to show what it holds.</summary>
public class GetProjectsImportPreviewCommand : ICommand<GetProjectsImportPreviewCommand, GetProjectsImportPreviewResponse>
{
    public required SpaceId SpaceId { get; set; }
    public required ProjectImportSource ImportSource { get; set; }
    public required SensitiveValue Password { get; set; }
}
