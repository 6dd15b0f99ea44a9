/*
 * Exposes a get_variable_names function that turns the model's string arguments into a
 * GetVariableNamesRequest and returns the mediator's response unchanged.
 */
using System.ComponentModel;
using Microsoft.SemanticKernel;
using Octopus.Server.Extensibility.Mediator;
using Octopus.Server.MessageContracts.Features.Spaces;
using Octopus.Server.MessageContracts.Features.Variables;
using Octopus.Server.MessageContracts.Git;
using Octopus.TinyTypes;

namespace Octopus.Ai.Plugins;

public class VariableNameAIPlugin : IAIPlugin
{
    private readonly IMediator mediator;

    public VariableNameAIPlugin(IMediator mediator)
    {
        this.mediator = mediator;
    }

    [KernelFunction("get_variable_names"),
     Description(
         "Retrieves all variable names for a given project and optional gitref that can be used within a deployment process and its associated scripts.")]
    public async Task<GetVariableNamesResponse> Invoke(string spaceId, string projectId, string gitRef,
        CancellationToken cancellationToken)
    {
        // The space id is converted with ToSpaceId, and the project id is passed through as a raw
        // string. An empty gitRef becomes null, so the request carries no Git ref; any other value
        // is wrapped as a GitUnknownRef without checking whether it names a branch, tag or commit.
        var request = new GetVariableNamesRequest()
        {
            SpaceId = spaceId.ToSpaceId(),
            Project = projectId,
            GitRef = gitRef == "" ? null : TinyType<string>.Create<GitUnknownRef>(gitRef)
        };
        var response = await mediator.Request(request, cancellationToken);
        return response;
    }
}
