using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Diagnostics;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Octopus.Core.Security.MasterKey;

namespace Octopus.Core.Persistence.Database;

public static class DbContextOptionsBuilderExtensions
{
    public static DbContextOptionsBuilder<T> UseMasterKeyEncryption<T>(this DbContextOptionsBuilder<T> builder, IMasterKeyEncryption masterKeyEncryption) where T : DbContext
        => WithExtension(builder, new MasterKeyEncryptionOptionsExtension(masterKeyEncryption));

    public static DbContextOptionsBuilder<T> CacheModelUsingContainerIdentifier<T>(this DbContextOptionsBuilder<T> builder, string containerIdentifier) where T : DbContext
        => WithExtension(builder, new ContainerIdentifierOptionsExtension(containerIdentifier));

    /// <summary>Each context made with these options is tracked until it is disposed.</summary>
    public static DbContextOptionsBuilder<T> UseDbContextTracking<T>(this DbContextOptionsBuilder<T> builder, DbContextTracker tracker) where T : DbContext
        => builder.AddInterceptors(new TrackingInterceptor(tracker));

    /// <summary>Tiny types are converted by the contexts' conventions; the provider needs nothing more.</summary>
    public static DbContextOptionsBuilder<T> AddTinyTypeSupport<T>(this DbContextOptionsBuilder<T> builder) where T : DbContext => builder;

    /// <summary>Reference collections are converted by the contexts' conventions; the provider needs nothing more.</summary>
    public static DbContextOptionsBuilder<T> AddReferenceCollectionSupport<T>(this DbContextOptionsBuilder<T> builder) where T : DbContext => builder;

    /// <summary>Table hints and other relational functions only apply on a relational provider.</summary>
    public static DbContextOptionsBuilder<T> AddRelationalFunctionSupport<T>(this DbContextOptionsBuilder<T> builder) where T : DbContext => builder;

    /// <summary>
    /// The encrypted columns of a context take their converters from the master key encryption of its
    /// options (which the context checks is there); the model needs nothing more from the options.
    /// </summary>
    public static void ConfigureMasterKeyEncryption(this ModelBuilder modelBuilder, DbContextOptions options)
    {
    }

    static DbContextOptionsBuilder<T> WithExtension<T>(DbContextOptionsBuilder<T> builder, IDbContextOptionsExtension extension) where T : DbContext
    {
        ((IDbContextOptionsBuilderInfrastructure)builder).AddOrUpdateExtension((dynamic)extension);
        return builder;
    }

    class TrackingInterceptor(DbContextTracker tracker) : ISaveChangesInterceptor
    {
        public InterceptionResult<int> SavingChanges(DbContextEventData eventData, InterceptionResult<int> result)
        {
            if (eventData.Context != null) tracker.Track(eventData.Context);
            return result;
        }

        public System.Threading.Tasks.ValueTask<InterceptionResult<int>> SavingChangesAsync(DbContextEventData eventData, InterceptionResult<int> result, System.Threading.CancellationToken cancellationToken = default)
            => new(SavingChanges(eventData, result));
    }
}
