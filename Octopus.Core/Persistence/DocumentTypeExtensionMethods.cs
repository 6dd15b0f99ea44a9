/*
 * Finds, once per process, the concrete tiny types in loaded assemblies whose names start with
 * Octopus, and in the Octopus-named assemblies they reference, directly or through each other.
 * Assemblies are walked depth first and each full name is visited once. Their types are then
 * filtered to non-abstract, non-generic-definition classes with TinyType<> somewhere among their
 * bases.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Octopus.TinyTypes;

namespace Octopus.Core.Persistence;

public static class DocumentTypeExtensionMethods
{
    /// <summary>
    /// Lazy runs the search only on first use and shares the result.
    /// </summary>
    static readonly Lazy<IReadOnlyList<Type>> tinyTypeIdTypes = new(FindTinyTypes);

    /// <summary>The tiny types of the server's assemblies (those named Octopus.*, and what they reference).</summary>
    public static IReadOnlyList<Type> TinyTypeIdTypes => tinyTypeIdTypes.Value;

    static IReadOnlyList<Type> FindTinyTypes()
    {
        var seen = new Dictionary<string, Assembly>();
        var pending = new Stack<Assembly>(AppDomain.CurrentDomain.GetAssemblies().Where(IsOctopus));
        while (pending.Count > 0)
        {
            var assembly = pending.Pop();
            if (!seen.TryAdd(assembly.FullName!, assembly))
                continue;
            foreach (var reference in assembly.GetReferencedAssemblies().Where(r => r.Name!.StartsWith("Octopus")))
                pending.Push(Assembly.Load(reference));
        }

        return seen.Values.SelectMany(LoadableTypes)
            .Where(t => t is { IsClass: true, IsAbstract: false, IsGenericTypeDefinition: false } && IsTinyType(t))
            .ToArray();
    }

    static bool IsOctopus(Assembly assembly) => assembly.GetName().Name!.StartsWith("Octopus");

    static bool IsTinyType(Type type)
    {
        for (var t = type.BaseType; t != null; t = t.BaseType)
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(TinyType<>))
                return true;
        return false;
    }

    internal static IEnumerable<Type> LoadableTypes(Assembly assembly)
    {
        // When some types fail to load, the ones that did load are still returned, without the
        // null slots.
        try { return assembly.GetTypes(); }
        catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null)!; }
    }
}
