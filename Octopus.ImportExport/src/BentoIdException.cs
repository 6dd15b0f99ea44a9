/*
 * Exception raised as a controlled failure, thrown by ImportDocument when an imported document
 * still carries its exported id.
 */
using Octopus.Shared;

namespace Octopus.ImportExport;

public class BentoIdException : ControlledFailureException
{
    public BentoIdException(string message) : base(message)
    {
    }

    public BentoIdException(string message, Exception innerException) : base(message, innerException)
    {
    }
}
