namespace Octopus.Core.Persistence.Database.Functions.Relational.Queryable;

/// <summary>SQL Server table hints.</summary>
public enum TableHint
{
    RowLock,
    UpdLock
}
