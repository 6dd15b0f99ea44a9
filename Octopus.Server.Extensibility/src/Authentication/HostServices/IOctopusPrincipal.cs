namespace Octopus.Server.Extensibility.Authentication.HostServices;

/// <summary>The signed-in user of a request, as the host sets it on the request's principal.</summary>
public interface IOctopusPrincipal
{
    string Id { get; }
}
