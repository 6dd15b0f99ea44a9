using System;
using System.Linq.Expressions;
using System.Reflection;
using Octopus.Core.Util;

namespace Octopus.Core.Model;

/// <summary>Sets a property that a document keeps read-only to its callers (its setter, of any access), as an import rewrites ids.</summary>
public static class DocumentPropertyExtensionMethods
{
    const BindingFlags AnyInstance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

    public static TDocument WithPropertyValue<TDocument, TValue>(this TDocument document, Expression<Func<TDocument, TValue>> property, TValue value) where TDocument : notnull
        => SetOn(typeof(TDocument), document, property, value);

    /// <summary>The property is looked up on the document's own type, so one declared read-only by an interface is found with its setter.</summary>
    public static TDocument WithPropertyValueOnTargetType<TDocument, TValue>(this TDocument document, Expression<Func<TDocument, TValue>> property, TValue value) where TDocument : notnull
        => SetOn(document.GetType(), document, property, value);

    static TDocument SetOn<TDocument, TValue>(Type type, TDocument document, Expression<Func<TDocument, TValue>> property, TValue value) where TDocument : notnull
    {
        var name = ((MemberExpression)property.Body).Member.Name;
        var settable = type.TryGetSettableProperty(name, AnyInstance) ?? throw new ArgumentException($"{type.Name}.{name} has no setter.");
        settable.SetValue(document, value);
        return document;
    }
}
