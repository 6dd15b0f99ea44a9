using System;

namespace Octopus.Core.Persistence;

/// <summary>The table a document type is kept in: one table a document type, named as the type.</summary>
public class TableNameProvider
{
    public string For(Type documentType) => documentType.Name;
}
