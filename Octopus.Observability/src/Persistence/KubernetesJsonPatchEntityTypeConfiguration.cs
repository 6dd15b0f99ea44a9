/*
 * Configures Entity Framework Core to treat KubernetesJsonPatch.DataVersion as a row version,
 * which makes it a concurrency token generated on add and update.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Octopus.Observability.Models;

namespace Octopus.Observability.Persistence
{
    public class KubernetesJsonPatchEntityTypeConfiguration : IEntityTypeConfiguration<KubernetesJsonPatch>
    {
        public void Configure(EntityTypeBuilder<KubernetesJsonPatch> builder)
        {
            builder.Property(e => e.DataVersion).IsRowVersion();
        }
    }
}
