using System;

namespace Octopus.Server.Extensibility.Authentication.HostServices
{
    /// <summary>
    /// The server's own sign-in settings, shared by every provider.
    /// </summary>
    public interface IAuthenticationConfigurationStore
    {
        /// <summary>
        /// How long a sign-in lasts before the user must sign in again.
        /// </summary>
        TimeSpan GetSessionTimeout();
    }
}
