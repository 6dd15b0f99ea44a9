using System;

namespace Octopus.Server.Extensibility.Authentication.HostServices;

/// <summary>The signed-in user may not reach what was asked for (another user's session, say).</summary>
public class UserDoesNotHaveAccessException(string message) : Exception(message)
{
    /// <summary>With the permissions the user lacks (none named when the refusal is not about a permission).</summary>
    public UserDoesNotHaveAccessException(string message, string[] missingPermissions) : this(message)
        => MissingPermissions = missingPermissions;

    public string[] MissingPermissions { get; } = [];
}
