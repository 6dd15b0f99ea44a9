/*
 * Reflection tests on properties that classify export model properties by type or by name. They
 * answer whether a property is a dictionary, whether its values are reference collections, which
 * kind of reference collection it is, and whether its name marks it as an ID or tag list. The file
 * also includes helpers that detect init-only setters and find the hidden backing field of an
 * auto-property. Each test reads only the declared property type and its names, never a property
 * value.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Autofac;
using Octopus.Core.Resources;
using Octopus.Server.MessageContracts;
using Octopus.TinyTypes;

namespace Octopus.ImportExport;

public static class PropertyInfoExtensionMethods
{
    /// <summary>
    /// Since &amp;&amp; binds tighter than ||, a property counts as a dictionary when any one of
    /// five checks passes. The type is IReadOnlyDictionary&lt;,&gt; itself, implements it, or
    /// derives directly from it, or it is assignable to non-generic IDictionary, or it is
    /// IDictionary&lt;,&gt; itself. For example, Dictionary&lt;string, int&gt; passes through the
    /// interface check.
    /// </summary>
    public static bool IsADictionary(this PropertyInfo property)
    {
        var propertyType = property.PropertyType;
        var propertyTypeInfo = property.PropertyType.GetTypeInfo();
        return propertyType is { IsGenericType: true, } &&
               propertyType.GetGenericTypeDefinition() == typeof(IReadOnlyDictionary<,>)
               || propertyType.GetInterfaces().Any(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IReadOnlyDictionary<,>))
               || propertyTypeInfo.BaseType is { IsGenericType: true } && propertyTypeInfo.BaseType.GetGenericTypeDefinition() == typeof(IReadOnlyDictionary<,>)
               || propertyType.IsAssignableTo(typeof(IDictionary)) // handle IDictionaries... but do not handle IReadOnlyDictionary because that's an unmappable interface type
               || propertyType is { IsGenericType: true } && propertyType.GetGenericTypeDefinition() == typeof(IDictionary<,>); // also handle generic IDictionaries
    }

    /// <summary>
    /// Checks the dictionary's value type, which is the second generic argument. For example,
    /// Dictionary&lt;string, ReferenceCollection&lt;string&gt;&gt; returns true.
    /// </summary>
    public static bool IsADictionaryReferenceCollection(this PropertyInfo property)
    {
        if (!IsADictionary(property))
            return false;

        var isReferenceCollection = false;
        var lastType = property.PropertyType;
        if (lastType.IsGenericType)
        {
            return TypeIsAStringReferenceCollection(lastType.GenericTypeArguments[1]);
        }

        // For a non-generic subclass, walks up the base types to the first generic one, or to
        // object, which leaves the result false.
        while (!lastType.IsGenericType && lastType != typeof(object) && !isReferenceCollection)
        {
            lastType = lastType.BaseType!;
        }

        if (lastType.IsGenericType)
        {
            isReferenceCollection = TypeIsAStringReferenceCollection(lastType.GenericTypeArguments[1]);
        }

        return isReferenceCollection;
    }

    /// <summary>
    /// A non-generic type passes if it is assignable to ReferenceCollection. A generic type must be
    /// ReferenceCollection&lt;T&gt; where T is string or assignable to TinyType&lt;string&gt;.
    /// </summary>
    static bool TypeIsAStringReferenceCollection(Type type)
    {
        if (!type.IsGenericType)
            return type.IsAssignableTo(typeof(ReferenceCollection));

        var isGenericReferenceCollection = type.GetGenericTypeDefinition() == typeof(ReferenceCollection<>);
        var collectionType = type.GenericTypeArguments.First();
        var isStringReferenceCollection = collectionType.IsAssignableTo(typeof(TinyType<string>)) || collectionType == typeof(string);

        return isGenericReferenceCollection && isStringReferenceCollection;
    }

    /// <summary>
    /// Matches ReferenceCollection&lt;T&gt; only when T implements IIdTinyType or
    /// IIdOrNameTinyType.
    /// </summary>
    public static bool IsATinyTypeReferenceCollection(this PropertyInfo property)
    {
        if (!property.PropertyType.IsGenericType)
            return false;

        return property.PropertyType.GetGenericTypeDefinition() == typeof(ReferenceCollection<>) &&
               (property.PropertyType.GenericTypeArguments.Single().IsAssignableTo(typeof(IIdTinyType)) ||
                property.PropertyType.GenericTypeArguments.Single().IsAssignableTo(typeof(IIdOrNameTinyType)));
    }

    public static bool IsNamedReferenceItemCollection(this PropertyInfo property)
    {
        return property.PropertyType.IsAssignableTo(typeof(NamedReferenceItemCollection)) ||
               property.PropertyType.IsAssignableTo(typeof(List<NamedReferenceItemExport>));
    }

    /// <summary>
    /// Unlike TypeIsAStringReferenceCollection, the generic form must be exactly
    /// ReferenceCollection&lt;string&gt;, so tiny-type element types do not pass here.
    /// </summary>
    public static bool IsAStringReferenceCollection(this PropertyInfo property)
    {
        if (!property.PropertyType.IsGenericType)
            return property.PropertyType.IsAssignableTo(typeof(ReferenceCollection));

        return property.PropertyType.GetGenericTypeDefinition() == typeof(ReferenceCollection<>) &&
               property.PropertyType.GenericTypeArguments.Single() == typeof(string);
    }

    public static bool IsAReferenceCollection(this PropertyInfo property)
    {
        return property.IsAStringReferenceCollection() || property.IsATinyTypeReferenceCollection() || property.IsNamedReferenceItemCollection();
    }

    /// <summary>
    /// The ordinal comparison is case-sensitive, so "ProjectIds" matches but "Projectids" does not.
    /// </summary>
    public static bool IsIdCollectionName(this PropertyInfo property)
    {
        return property.Name.EndsWith("Ids", StringComparison.Ordinal);
    }

    public static bool IsTenantTagsCollectionName(this PropertyInfo property)
    {
        return property.Name.Equals("TenantTags", StringComparison.Ordinal);
    }

    public static bool IsProjectTagsCollectionName(this PropertyInfo property)
    {
        return property.Name.Equals("ProjectTags", StringComparison.Ordinal);
    }

    /// <summary>
    /// The declaring type's name must contain both "Environment" and "Export". For example, Tags on
    /// EnvironmentExport matches, but Tags on Environment does not.
    /// </summary>
    public static bool IsEnvironmentTagsCollectionName(this PropertyInfo property)
    {
        return property.Name.Equals("Tags", StringComparison.Ordinal) &&
               property.DeclaringType?.Name.Contains("Environment", StringComparison.Ordinal) == true &&
               property.DeclaringType?.Name.Contains("Export", StringComparison.Ordinal) == true;
    }

    /// <summary>
    /// C# marks an init accessor with a required IsExternalInit modifier on the setter's return
    /// parameter, which is what this checks for.
    /// </summary>
    public static bool IsInitOnly(this PropertyInfo property)
    {
        var method = property.SetMethod;
        return method != null &&
               method.ReturnParameter.GetRequiredCustomModifiers().Contains(typeof(IsExternalInit));
    }

    /// <summary>
    /// Gives null unless the property is an auto-property with a CompilerGenerated getter and a
    /// matching CompilerGenerated instance field. The search uses DeclaringType, so an inherited
    /// property is found on the type that declares it.
    /// </summary>
    public static FieldInfo? GetBackingField(this PropertyInfo propertyInfo)
    {
        if (propertyInfo is null)
        {
            throw new ArgumentNullException(nameof(propertyInfo));
        }

        var getMethod = propertyInfo.GetGetMethod(nonPublic: true);

        if (!propertyInfo.CanRead || !(getMethod!.IsDefined(typeof(CompilerGeneratedAttribute), inherit: true)))
        {
            return null;
        }

        var backingFieldName = GetBackingFieldName(propertyInfo.Name);
        var field = propertyInfo.DeclaringType?.GetField(backingFieldName, BindingFlags.NonPublic | BindingFlags.Instance);

        if (field is null)
        {
            return null;
        }

        if (!field.IsDefined(typeof(CompilerGeneratedAttribute), inherit: true))
        {
            return null;
        }

        return field;
    }

    static string GetBackingFieldName(string propertyName)
    {
        // For example, a property named Name maps to the field "<Name>k__BackingField".
        return $"<{propertyName}>k__BackingField";
    }
}
