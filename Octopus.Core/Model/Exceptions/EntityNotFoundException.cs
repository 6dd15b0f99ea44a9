using System;

namespace Octopus.Core.Model.Exceptions;

/// <summary>Thrown when a document that must exist is not found.</summary>
public class EntityNotFoundException : Exception
{
    public EntityNotFoundException() : base("The resource was not found.")
    {
    }

    public EntityNotFoundException(string message) : base(message)
    {
    }
}
