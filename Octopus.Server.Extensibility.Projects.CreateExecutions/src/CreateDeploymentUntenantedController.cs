/*
 * Exposes a space-scoped POST endpoint for untenanted deployments. It reads the command from the
 * request body, passes it to the mediator and returns the mediator's response as the HTTP result.
 */
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Octopus.Server.Extensibility.Mediator;
using Octopus.Server.Extensibility.Projects.CreateExecutions.MessageContracts;
using Octopus.Server.Extensibility.Web.Extensions;

namespace Octopus.Server.Extensibility.Projects.CreateExecutions;

[ApiController]
public class CreateDeploymentUntenantedController : SpaceScopedApiController
{
    readonly IHttpContextAccessor httpContextAccessor;
    readonly IMediator mediator;

    public CreateDeploymentUntenantedController(IMediator mediator, IHttpContextAccessor httpContextAccessor)
    {
        this.httpContextAccessor = httpContextAccessor;
        this.mediator = mediator;
    }
    
    /// <summary>
    /// The route sits under the space-scoped base route, next to the tenanted endpoint, with its
    /// own untenanted/v1 path.
    /// </summary>
    [HttpPost("deployments/create/untenanted/v1")]
    public async Task<CreateDeploymentUntenantedResponseV1> Create([FromBody]CreateDeploymentUntenantedCommandV1 untenantedCommandV1, CancellationToken cancellationToken)
    {
        return await mediator.Do(untenantedCommandV1, cancellationToken);
    }
}
