using System;

namespace Octopus.Shared;

/// <summary>
/// A failure the server expects and explains to the user: its message is shown as it is, without a
/// stack trace.
/// </summary>
public class ControlledFailureException : Exception
{
    public ControlledFailureException()
    {
    }

    public ControlledFailureException(string message) : base(message)
    {
    }

    public ControlledFailureException(string message, Exception innerException) : base(message, innerException)
    {
    }
}
