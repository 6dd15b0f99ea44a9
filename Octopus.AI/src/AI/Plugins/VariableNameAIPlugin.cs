/*
 * Lets a Semantic Kernel AI model list a project's variable names. It turns the function's string
 * arguments into a variable-names request, sends it through the server mediator, and returns the
 * mediator's response unchanged.
 */
namespace Octopus.AI.Plugins
{
    using System.ComponentModel;
    using System.Threading;
    using System.Threading.Tasks;
    using Microsoft.SemanticKernel;
    using Octopus.Server.Extensibility.Mediator;
    using Octopus.Server.MessageContracts.Features.Spaces;
    using Octopus.Server.MessageContracts.Features.Variables;
    using Octopus.Server.MessageContracts.Git;
    using Octopus.TinyTypes;

    public class VariableNameAIPlugin: IAIPlugin
    {
        private IMediator _mediator;

        public VariableNameAIPlugin(IMediator mediator)
        {
            _mediator = mediator;
        }

        /// <summary>
        /// The model calls this function under the name "GetVariableNames", not the C# method name.
        /// The Description text tells the model when to call it.
        /// </summary>
        [KernelFunction("GetVariableNames")]
        [Description("Retrieves all variable names for a given project and optional gitref that can be used within a deployment process and its associated scripts.")]
        public async Task<GetVariableNamesResponse?> Invoke(string spaceId, string projectId, string gitRef, CancellationToken cancellationToken)
        {
            var getVariableNamesRequest = new GetVariableNamesRequest
            {
                SpaceId = spaceId.ToSpaceId(),
                Project = projectId,
                GitRef = gitRef == "" ? null : TinyType<string>.Create<GitUnknownRef>(gitRef),
            };

            // The caller's cancellation token is passed on, so cancelling the function call can
            // stop the mediator request.
            var getVariablesResponse = await _mediator.Request<GetVariableNamesRequest, GetVariableNamesResponse>(getVariableNamesRequest, cancellationToken);
            return getVariablesResponse;
        }
    }
}
