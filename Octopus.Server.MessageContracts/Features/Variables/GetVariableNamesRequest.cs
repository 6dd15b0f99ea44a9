using Octopus.Server.MessageContracts.Features.Spaces;
using Octopus.Server.MessageContracts.Git;

namespace Octopus.Server.MessageContracts.Features.Variables;

/// <summary>The names of the variables a project's process and scripts can use; GitRef for a project kept in Git.</summary>
public class GetVariableNamesRequest : IRequest<GetVariableNamesRequest, GetVariableNamesResponse>
{
    public required SpaceId SpaceId { get; init; }
    public required string Project { get; init; }
    public GitUnknownRef? GitRef { get; init; }
}
