using System.Linq;

namespace Octopus.Core.Persistence.Database.Functions.Relational.Queryable;

public static class TableHintQueryableExtensions
{
    /// <summary>
    /// Table hints are SQL Server's; the InMemory provider here has no locks to take, so the query stays as it is.
    /// </summary>
    public static IQueryable<T> WithTableHints<T>(this IQueryable<T> source, params TableHint[] hints) => source;
}
