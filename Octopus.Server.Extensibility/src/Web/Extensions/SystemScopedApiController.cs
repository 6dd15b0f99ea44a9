using Microsoft.AspNetCore.Mvc;

namespace Octopus.Server.Extensibility.Web.Extensions;

/// <summary>
/// Base of the extensions' API controllers whose actions are not scoped to a space.
/// </summary>
[ApiController]
public abstract class SystemScopedApiController : ControllerBase
{
}
