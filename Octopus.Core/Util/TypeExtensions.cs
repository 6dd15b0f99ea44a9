using System;
using System.Reflection;

namespace Octopus.Core.Util;

public static class TypeExtensions
{
    /// <summary>The property of that name which has a setter (of any access), or null.</summary>
    public static PropertyInfo? TryGetSettableProperty(this Type type, string name, BindingFlags bindingFlags)
    {
        for (var current = type; current != null; current = current.BaseType)
            if (current.GetProperty(name, bindingFlags | BindingFlags.DeclaredOnly) is { CanWrite: true } property)
                return property;
        return null;
    }
}
