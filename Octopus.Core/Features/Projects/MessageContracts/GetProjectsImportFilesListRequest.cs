using Octopus.Server.MessageContracts;
using Octopus.Server.MessageContracts.Features.Spaces;

namespace Octopus.Core.Features.Projects.MessageContracts;

/// <summary>Lists the import archives uploaded to a space.</summary>
public class GetProjectsImportFilesListRequest : IRequest<GetProjectsImportFilesListRequest, GetProjectsImportFilesListResponse>
{
    public required SpaceId SpaceId { get; set; }
}
