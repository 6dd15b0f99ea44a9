using Octopus.Server.MessageContracts;
using Octopus.Server.MessageContracts.Features.Spaces;

namespace Octopus.Core.Features.Projects.MessageContracts;

/// <summary>Uploads an import archive to the space's imports folder.</summary>
public class UploadImportFileCommand : ICommand<UploadImportFileCommand, UploadImportFileResponse>
{
    public required SpaceId SpaceId { get; set; }
    public required UploadedFile File { get; set; }
}
