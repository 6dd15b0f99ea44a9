using System;

namespace Octopus.Core.Persistence;

/// <summary>The schema and table a document type is kept in, for raw SQL.</summary>
public static class TableName
{
    public const string DefaultSchema = "dbo";

    public static (string schema, string tableName) ForWithSchema(Type documentType) => (DefaultSchema, new TableNameProvider().For(documentType));
}
