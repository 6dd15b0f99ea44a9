using System;
using System.Collections.Generic;
using System.Linq;

namespace Octopus.Core.Persistence;

/// <summary>The id prefixes of the documents of a kind (e.g. "Projects" in "Projects-1").</summary>
public static class DocumentTypeExtensions
{
    static readonly Dictionary<string, string> PrefixesNotNamedAfterTheirType = new() { ["DeploymentEnvironment"] = "Environments" };

    /// <summary>
    /// The id prefixes of the non-abstract document types that are, or derive from, the given type,
    /// as regular expression alternatives ("Projects|Channels"); one that never matches if there is none.
    /// </summary>
    public static string NonAbstractPrefixedTypeNames(this Type type)
    {
        var prefixes = AppDomain.CurrentDomain.GetAssemblies()
            .Where(a => a.GetName().Name?.StartsWith("Octopus", StringComparison.Ordinal) == true)
            .SelectMany(DocumentTypeExtensionMethods.LoadableTypes)
            .Where(t => t is { IsClass: true, IsAbstract: false } && type.IsAssignableFrom(t))
            .Select(IdPrefix)
            .Distinct()
            .ToArray();
        return prefixes.Length == 0 ? "(?!)" : string.Join("|", prefixes);
    }

    public static string IdPrefix(Type documentType)
    {
        var name = documentType.Name.EndsWith("Base", StringComparison.Ordinal) ? documentType.Name[..^4] : documentType.Name;
        return PrefixesNotNamedAfterTheirType.TryGetValue(name, out var prefix) ? prefix : name + "s";
    }
}
