using System;
using System.Collections.Generic;

namespace Octopus.Core.Serialization.ExportModel;

/// <summary>
/// The document types that an export writes through an export model of their own, and how each
/// is turned into it. A type with no export model is written as it is stored.
/// </summary>
public static class ExportModelMapper
{
    static readonly Dictionary<Type, (Type ExportModelType, Func<object, object> Export)> Mappings = new();

    public static Type? GetExportModelType(Type documentType)
        => Mappings.TryGetValue(documentType, out var mapping) ? mapping.ExportModelType : null;

    public static object Export(object document) => Mappings[document.GetType()].Export(document);
}
