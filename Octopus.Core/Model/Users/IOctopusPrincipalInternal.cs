using Octopus.Server.Extensibility.Authentication.HostServices;

namespace Octopus.Core.Model.Users;

/// <summary>The principal the server acts for in a unit of work.</summary>
public interface IOctopusPrincipalInternal : IOctopusPrincipal
{
}
