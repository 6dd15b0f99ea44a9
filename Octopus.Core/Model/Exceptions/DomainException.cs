using System;

namespace Octopus.Core.Model.Exceptions
{
    /// <summary>
    /// A failure of a rule of the domain, whose message is meant for the user.
    /// </summary>
    public class DomainException : Exception
    {
        public DomainException(string message) : base(message)
        {
        }

        public DomainException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
