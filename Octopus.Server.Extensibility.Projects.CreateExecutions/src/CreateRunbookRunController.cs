/*
 * Exposes the space-scoped POST endpoint for runbook run commands. It binds the request body to
 * the command and forwards it, with the request's cancellation token, to the mediator. The
 * mediator's registered handler does all the work and supplies the response.
 */
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using Octopus.Server.Extensibility.Mediator;
using Octopus.Server.Extensibility.Projects.CreateExecutions.MessageContracts;
using Octopus.Server.Extensibility.Web.Extensions;

namespace Octopus.Server.Extensibility.Projects.CreateExecutions
{
    [ApiController]
    public class CreateRunbookRunController : SpaceScopedApiController
    {
        readonly IMediator mediator;

        public CreateRunbookRunController(IMediator mediator)
        {
            this.mediator = mediator;
        }

        [HttpPost("runbook-runs/create/v1")]
        public async Task<CreateRunbookRunResponseV1> Create([FromBody]CreateRunbookRunCommandV1 commandV1, CancellationToken cancellationToken) =>
            await mediator.Do<CreateRunbookRunCommandV1, CreateRunbookRunResponseV1>(commandV1, cancellationToken);
    }
}
