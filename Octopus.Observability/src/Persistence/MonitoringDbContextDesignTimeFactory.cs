/*
 * Gives EF Core design-time tools an ObservabilityDbContext that targets SQL Server with no
 * connection string; NoEncryption is supplied because the context's constructor throws unless a
 * master key encryption option is present.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Design;
using Octopus.Core.Persistence.Database;
using Octopus.Core.Security.MasterKey;

// ReSharper disable once CheckNamespace
namespace Octopus.Observability.Persistence;

public class MonitoringDbContextDesignTimeFactory : IDesignTimeDbContextFactory<ObservabilityDbContext>
{
    public ObservabilityDbContext CreateDbContext(string[] args)
    {
        var options = new DbContextOptionsBuilder<ObservabilityDbContext>()
            .UseSqlServer()
            .UseMasterKeyEncryption(new NoEncryption())
            .Options;

        return new ObservabilityDbContext(options);
    }
}
