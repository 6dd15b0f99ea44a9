using System;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;

namespace Octopus.Core.Extensions;

/// <summary>
/// Bulk deletes and updates that run in the database on a relational provider, and through the change
/// tracker on one that has none (EF Core's InMemory provider, which the contexts run on here).
/// </summary>
public static class AnyProviderBulkExtensions
{
    public static async Task<int> ExecuteDeleteOnAnyProviderAsync<T>(this IQueryable<T> query, DbContext context, CancellationToken cancellationToken) where T : class
    {
        if (context.Database.IsRelational())
            return await query.ExecuteDeleteAsync(cancellationToken);

        var rows = await query.ToListAsync(cancellationToken);
        context.RemoveRange(rows);
        await context.SaveChangesAsync(cancellationToken);
        return rows.Count;
    }

    public static async Task<int> ExecuteUpdateOnAnyProviderAsync<T, TProperty>(this IQueryable<T> query, DbContext context, Expression<Func<T, TProperty>> property, TProperty value, CancellationToken cancellationToken) where T : class
    {
        if (context.Database.IsRelational())
            return await query.ExecuteUpdateAsync(setters => setters.SetProperty(property, value), cancellationToken);

        var rows = await query.ToListAsync(cancellationToken);
        foreach (var row in rows)
            context.Entry(row).Property(property).CurrentValue = value;
        await context.SaveChangesAsync(cancellationToken);
        return rows.Count;
    }
}
