/*
 * Exposes a space-scoped HTTP POST endpoint that reads a Git runbook run command from the request
 * body. It passes the command to the mediator and returns whatever response the registered handler
 * produces. The controller does nothing beyond this forwarding.
 */
using Microsoft.AspNetCore.Mvc;
using Octopus.Server.Extensibility.Web.Extensions;
using System.Threading;
using System.Threading.Tasks;
using Octopus.Server.Extensibility.Mediator;
using Octopus.Server.Extensibility.Projects.CreateExecutions.MessageContracts;

namespace Octopus.Server.Extensibility.Projects.CreateExecutions
{
    [ApiController]
    [ApiExplorerSettings(IgnoreApi = true)] // best-effort approach to ensuring this doesn't show up in the docs
    public class CreateGitRunbookRunController : SpaceScopedApiController
    {
        readonly IMediator mediator;

        public CreateGitRunbookRunController(IMediator mediator)
        {
            this.mediator = mediator;
        }

        /// <summary>
        /// The version is part of the route, so changing it changes the URL that callers post to.
        /// </summary>
        [HttpPost("runbook-runs/git/create/v1")]
        public async Task<CreateGitRunbookRunResponseV1> Create([FromBody] CreateGitRunbookRunCommandV1 commandV1, CancellationToken cancellationToken) =>
            await mediator.Do<CreateGitRunbookRunCommandV1, CreateGitRunbookRunResponseV1>(commandV1, cancellationToken);
    }
}
