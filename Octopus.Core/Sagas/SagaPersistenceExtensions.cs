using System.Linq;
using Microsoft.EntityFrameworkCore.ChangeTracking;

namespace Octopus.Core.Sagas;

public static class SagaPersistenceExtensions
{
    /// <summary>A saga is loaded whole; its state has no related rows to split a query over, so the query stays as it is.</summary>
    public static IQueryable<T> UseQuerySplittingBehaviorForAggregate<T>(this IQueryable<T> source) where T : class => source;

    /// <summary>Finds the changes made to a tracked saga, so that saving writes them.</summary>
    public static void DetectAggregateChanges(this EntityEntry entry) => entry.DetectChanges();
}
