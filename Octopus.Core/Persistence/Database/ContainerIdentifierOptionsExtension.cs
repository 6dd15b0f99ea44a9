using System.Collections.Generic;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.Extensions.DependencyInjection;

namespace Octopus.Core.Persistence.Database;

/// <summary>
/// Gives each container its own internal service provider of EF Core, so that the model (whose
/// converters hold the container's master key) is built and cached once per container.
/// </summary>
public class ContainerIdentifierOptionsExtension(string containerIdentifier) : IDbContextOptionsExtension
{
    public string ContainerIdentifier { get; } = containerIdentifier;

    public DbContextOptionsExtensionInfo Info => new ExtensionInfo(this);

    public void ApplyServices(IServiceCollection services)
    {
    }

    public void Validate(IDbContextOptions options)
    {
    }

    class ExtensionInfo(ContainerIdentifierOptionsExtension extension) : DbContextOptionsExtensionInfo(extension)
    {
        public override bool IsDatabaseProvider => false;
        public override string LogFragment => $"Container={extension.ContainerIdentifier} ";
        public override int GetServiceProviderHashCode() => extension.ContainerIdentifier.GetHashCode();
        public override bool ShouldUseSameServiceProvider(DbContextOptionsExtensionInfo other)
            => other is ExtensionInfo info && info.Extension is ContainerIdentifierOptionsExtension o && o.ContainerIdentifier == extension.ContainerIdentifier;
        public override void PopulateDebugInfo(IDictionary<string, string> debugInfo) => debugInfo["Container"] = extension.ContainerIdentifier;
    }
}
