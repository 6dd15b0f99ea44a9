using System.Collections.Generic;
using Microsoft.EntityFrameworkCore;

namespace Octopus.Core.Persistence.Database;

/// <summary>Keeps the EF Core contexts that are open, until each is disposed.</summary>
public class DbContextTracker
{
    readonly HashSet<DbContext> contexts = new(ReferenceEqualityComparer.Instance);

    public int OpenContexts
    {
        get { lock (contexts) return contexts.Count; }
    }

    public void Track(DbContext context)
    {
        lock (contexts) contexts.Add(context);
    }

    public void Untrack(DbContext context)
    {
        lock (contexts) contexts.Remove(context);
    }
}
