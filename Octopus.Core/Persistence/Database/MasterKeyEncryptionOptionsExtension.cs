/*
 * Holds an IMasterKeyEncryption inside a context's options so the context can find it for its
 * encrypted columns. It registers no services and validates nothing, and its info lets contexts
 * that differ only in this instance share one internal service provider.
 */
using System.Collections.Generic;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.Extensions.DependencyInjection;
using Octopus.Core.Security.MasterKey;

namespace Octopus.Core.Persistence.Database;

/// <summary>Carries the master key encryption in a context's options, for the columns it encrypts.</summary>
public class MasterKeyEncryptionOptionsExtension(IMasterKeyEncryption masterKeyEncryption) : IDbContextOptionsExtension
{
    public IMasterKeyEncryption MasterKeyEncryption { get; } = masterKeyEncryption;

    public DbContextOptionsExtensionInfo Info => new ExtensionInfo(this);

    public void ApplyServices(IServiceCollection services)
    {
    }

    public void Validate(IDbContextOptions options)
    {
    }

    class ExtensionInfo(IDbContextOptionsExtension extension) : DbContextOptionsExtensionInfo(extension)
    {
        public override bool IsDatabaseProvider => false;
        public override string LogFragment => "MasterKeyEncryption ";
        /// <summary>
        /// A fixed hash, together with a match on any ExtensionInfo, means two option sets with
        /// different encryption instances still reuse the same EF Core service provider.
        /// </summary>
        public override int GetServiceProviderHashCode() => 0;
        public override bool ShouldUseSameServiceProvider(DbContextOptionsExtensionInfo other) => other is ExtensionInfo;
        public override void PopulateDebugInfo(IDictionary<string, string> debugInfo) => debugInfo["MasterKeyEncryption"] = "1";
    }
}
