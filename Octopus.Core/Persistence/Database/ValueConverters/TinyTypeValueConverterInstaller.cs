/*
 * Gives each listed tiny type a TinyTypeValueConverter closed over that type and over the value
 * type found from its TinyType<> base; types with no such base are skipped.
 */
using System;
using System.Collections.Generic;
using Microsoft.EntityFrameworkCore;
using Octopus.TinyTypes;

namespace Octopus.Core.Persistence.Database.ValueConverters;

public static class TinyTypeValueConverterInstaller
{
    /// <summary>Every property of one of the given tiny types is stored as the value it wraps.</summary>
    public static void Install(ModelConfigurationBuilder configurationBuilder, IEnumerable<Type> tinyTypes)
    {
        foreach (var tinyType in tinyTypes)
        {
            var valueType = ValueTypeOf(tinyType);
            if (valueType != null)
                configurationBuilder.Properties(tinyType).HaveConversion(typeof(TinyTypeValueConverter<,>).MakeGenericType(tinyType, valueType));
        }
    }

    /// <summary>
    /// Walks up the base classes: a type deriving from TinyType&lt;string&gt; through any number of
    /// classes gives typeof(string); if none is found, the result is null.
    /// </summary>
    internal static Type? ValueTypeOf(Type type)
    {
        for (var t = type.BaseType; t != null; t = t.BaseType)
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(TinyType<>))
                return t.GetGenericArguments()[0];
        return null;
    }
}
