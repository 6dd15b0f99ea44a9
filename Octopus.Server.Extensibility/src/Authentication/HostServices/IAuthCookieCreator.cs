using System;
using System.Collections.Generic;

namespace Octopus.Server.Extensibility.Authentication.HostServices
{
    /// <summary>
    /// Starts a signed-in session for a user and gives the cookies that carry it.
    /// </summary>
    public interface IAuthCookieCreator
    {
        IReadOnlyList<AuthCookie> CreateAuthCookies(string userId, TimeSpan sessionTimeout);
    }
}
