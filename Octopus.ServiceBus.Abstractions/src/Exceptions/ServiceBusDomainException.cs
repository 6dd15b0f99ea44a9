/*
 * Exception for rule violations in this library, such as a negative side-effect delay. Its
 * constructors only forward to Exception.
 */
namespace Octopus.ServiceBus.Abstractions.Exceptions;

public class ServiceBusDomainException : Exception
{
    public ServiceBusDomainException()
    {
    }

    public ServiceBusDomainException(string message)
        : base(message)
    {
    }

    public ServiceBusDomainException(string message, Exception inner)
        : base(message, inner)
    {
    }
}
