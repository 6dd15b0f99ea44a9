using Octopus.Server.Extensibility.Authentication.HostServices;

namespace Octopus.Server.Authentication;

/// <summary>
/// The server's sign-in settings, from the "Octopus:Authentication" section of its configuration.
/// </summary>
class AuthenticationConfigurationStore : IAuthenticationConfigurationStore
{
    readonly IConfiguration configuration;

    public AuthenticationConfigurationStore(IConfiguration configuration)
    {
        this.configuration = configuration;
    }

    public TimeSpan GetSessionTimeout() => configuration.GetValue("Octopus:Authentication:SessionTimeout", TimeSpan.FromHours(8));
}
