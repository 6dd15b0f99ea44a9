using System;

namespace Octopus.Server.Extensibility.Authentication.HostServices;

/// <summary>The signed-in user may not reach what was asked for (another user's session, say).</summary>
public class UserDoesNotHaveAccessException(string message) : Exception(message);
