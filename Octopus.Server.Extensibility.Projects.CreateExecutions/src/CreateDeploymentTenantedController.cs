/*
 * Exposes a space-scoped POST endpoint that hands a tenanted deployment command to the mediator
 * and returns its response unchanged.
 */
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using Octopus.Server.Extensibility.Mediator;
using Octopus.Server.Extensibility.Projects.CreateExecutions.MessageContracts;
using Octopus.Server.Extensibility.Web.Extensions;

namespace Octopus.Server.Extensibility.Projects.CreateExecutions;

[ApiController]
public class CreateDeploymentTenantedController : SpaceScopedApiController
{
    readonly IMediator mediator;
    public CreateDeploymentTenantedController(IMediator mediator)
    {
        this.mediator = mediator;
    }

    /// <summary>
    /// The parameter has no [FromBody], but because the class has [ApiController], ASP.NET Core
    /// still binds this complex type from the request body.
    /// </summary>
    [HttpPost("deployments/create/tenanted/v1")]
    public async Task<CreateDeploymentTenantedResponseV1> Create(CreateDeploymentTenantedCommandV1 command, CancellationToken cancellationToken)
    {
        return await mediator.Do(command, cancellationToken);
    }
}
