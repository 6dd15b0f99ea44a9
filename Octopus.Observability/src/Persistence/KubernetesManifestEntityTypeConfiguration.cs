/*
 * Configures Entity Framework Core to treat KubernetesManifest.DataVersion as a row version, which
 * makes it a concurrency token generated on add and update.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Octopus.Observability.Models;

namespace Octopus.Observability.Persistence
{
    public class KubernetesManifestEntityTypeConfiguration : IEntityTypeConfiguration<KubernetesManifest>
    {
        public void Configure(EntityTypeBuilder<KubernetesManifest> builder)
        {
            builder.Property(e => e.DataVersion).IsRowVersion();
        }
    }
}
