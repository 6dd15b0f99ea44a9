using Microsoft.AspNetCore.Mvc;

namespace Octopus.Server.Extensibility.Web.Extensions;

/// <summary>
/// Base of the extensions' API controllers whose actions are scoped to a space: their routes sit under the space's.
/// </summary>
[ApiController]
[Route("api/{spaceId}")]
public abstract class SpaceScopedApiController : ControllerBase
{
}
