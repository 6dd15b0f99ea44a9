using System;

namespace Octopus.Server.Extensibility.Sashimi.Server.Contracts;

/// <summary>
/// A deployment failure whose cause is known and told to the user as it is, without a stack trace.
/// </summary>
public class KnownDeploymentFailureException : Exception
{
    public KnownDeploymentFailureException(string message) : base(message)
    {
    }
}
