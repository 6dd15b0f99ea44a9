using System;
using Octopus.TinyTypes;

namespace Octopus.Core.Persistence;

/// <summary>Whether the ids of a document type are allocated by the server (not made by the database).</summary>
public static class KeyCreation
{
    public static bool IsSupportedFor(Type documentType)
    {
        var idType = documentType.GetProperty("Id")?.PropertyType;
        return idType == typeof(string) || idType == typeof(int) || idType == typeof(long) || idType == typeof(Guid)
               || typeof(TinyType<string>).IsAssignableFrom(idType) || typeof(TinyType<Guid>).IsAssignableFrom(idType);
    }
}
