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

    /// <summary>The kind of entity that was not found.</summary>
    public string? EntityType { get; private set; }

    public EntityNotFoundException WithEntityType<T>() => WithEntityType(typeof(T));

    public EntityNotFoundException WithEntityType(Type entityType)
    {
        EntityType = entityType.Name;
        return this;
    }

    public EntityNotFoundException WithEntityId(object? id) => WithData("EntityId", id);

    public EntityNotFoundException WithEntityIds(System.Collections.IEnumerable ids) => WithData("EntityIds", ids);

    /// <summary>Adds a value that identified what was looked for.</summary>
    public EntityNotFoundException WithData(string key, object? value)
    {
        Data[key] = value;
        return this;
    }
}
