/*
 * Replaces the ServerTaskId column on DesiredResources with an indexed, required DeploymentId of
 * at most 50 characters. Up drops the old column, adds the new one and indexes it. Down removes
 * the index before the column and then restores ServerTaskId as a nullable column. Neither
 * direction carries values across, so data in the dropped column is lost. BuildTargetModel
 * captures the schema after Up, in which LiveResources is still keyed by (MachineId, Id).
 */
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;
using Octopus.Observability.Models;

#nullable disable

namespace Octopus.Observability.Persistence.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(ObservabilityDbContext))]
    [Migration("20240918061922_SwapServerTaskIdForDeploymentIdOnObservabilityDesiredResource")]
    public class SwapServerTaskIdForDeploymentIdOnObservabilityDesiredResource : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Dropping the column discards every stored ServerTaskId. No value is copied into
            // DeploymentId.
            migrationBuilder.DropColumn(
                name: "ServerTaskId",
                schema: "Observability",
                table: "DesiredResources");

            // DeploymentId is non-null, so a default is needed to fill existing rows when the
            // column is added. Those rows keep that default until application code writes a real
            // value.
            migrationBuilder.AddColumn<string>(
                name: "DeploymentId",
                schema: "Observability",
                table: "DesiredResources",
                type: "nvarchar(50)",
                maxLength: 50,
                nullable: false,
                defaultValue: "");

            // This is a non-unique index, so many desired resources can share one DeploymentId. It
            // supports filtering on that column.
            migrationBuilder.CreateIndex(
                name: "IX_DesiredResources_DeploymentId",
                schema: "Observability",
                table: "DesiredResources",
                column: "DeploymentId");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // SQL Server will not drop a column while an index still references it. So the index
            // must go before the DropColumn below.
            migrationBuilder.DropIndex(
                name: "IX_DesiredResources_DeploymentId",
                schema: "Observability",
                table: "DesiredResources");

            // Rolling back discards all DeploymentId values.
            migrationBuilder.DropColumn(
                name: "DeploymentId",
                schema: "Observability",
                table: "DesiredResources");

            // The restored column is nullable so it can be added to a table that already has rows.
            // Every existing row gets null, and earlier ServerTaskId values do not come back.
            migrationBuilder.AddColumn<string>(
                name: "ServerTaskId",
                schema: "Observability",
                table: "DesiredResources",
                type: "nvarchar(max)",
                nullable: true);
        }

        /// <inheritdoc />
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
            // Entities without a schema go to Observability. 128 is SQL Server's maximum
            // identifier length, used when EF Core builds constraint and index names.
            modelBuilder
                .HasDefaultSchema("Observability")
                .HasAnnotation("ProductVersion", "8.0.8")
                .HasAnnotation("Relational:MaxIdentifierLength", 128);

            // This sets identity as the strategy for integer keys. All keys in this model are Guid
            // or string.
            SqlServerModelBuilderExtensions.UseIdentityColumns(modelBuilder);

            modelBuilder.Entity("Octopus.Observability.Models.ApplicationInstance", b =>
                {
                    b.Property<Guid>("Id")
                        .HasColumnType("uniqueidentifier");

                    // rowversion is set by SQL Server on each insert and update. As a concurrency
                    // token, it makes an update or delete based on a stale copy match no row and
                    // raise a concurrency exception.
                    b.Property<byte[]>("DataVersion")
                        .IsConcurrencyToken()
                        .IsRequired()
                        .ValueGeneratedOnAddOrUpdate()
                        .HasColumnType("rowversion");

                    b.Property<string>("EnvironmentId")
                        .IsRequired()
                        .HasColumnType("nvarchar(450)");

                    b.Property<DateTimeOffset>("LastUpdated")
                        .HasColumnType("datetimeoffset");

                    b.Property<string>("ProjectId")
                        .IsRequired()
                        .HasColumnType("nvarchar(450)");

                    b.Property<string>("SpaceId")
                        .IsRequired()
                        .HasColumnType("nvarchar(450)");

                    b.Property<int>("Status")
                        .HasColumnType("int");

                    b.Property<string>("TenantId")
                        .HasColumnType("nvarchar(450)");

                    b.HasKey("Id");

                    // Rows with a null TenantId are outside the filtered index. So uniqueness of
                    // (Space, Project, Tenant, Environment) only holds for tenanted instances.
                    b.HasIndex("SpaceId", "ProjectId", "TenantId", "EnvironmentId")
                        .IsUnique()
                        .HasFilter("[TenantId] IS NOT NULL");

                    b.ToTable("ApplicationInstances", "Observability");
                });

            modelBuilder.Entity("Octopus.Observability.Models.DesiredResource", b =>
                {
                    b.Property<Guid>("Id")
                        .HasColumnType("uniqueidentifier");

                    b.Property<Guid>("ApplicationInstanceId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<byte[]>("DataVersion")
                        .IsConcurrencyToken()
                        .IsRequired()
                        .ValueGeneratedOnAddOrUpdate()
                        .HasColumnType("rowversion");

                    // The 50-character limit is enforced both by the column type and by EF Core's
                    // max-length metadata, so longer values fail when saved.
                    b.Property<string>("DeploymentId")
                        .IsRequired()
                        .HasMaxLength(50)
                        .HasColumnType("nvarchar(50)");

                    b.Property<string>("KubernetesNamespace")
                        .HasMaxLength(253)
                        .HasColumnType("nvarchar(253)");

                    b.Property<DateTimeOffset>("LastUpdated")
                        .HasColumnType("datetimeoffset");

                    // MachineId here is nvarchar(max) and is in no key or index. The LiveResources
                    // MachineId, which is part of a key, is nvarchar(450) to stay within SQL
                    // Server's 900-byte index key size.
                    b.Property<string>("MachineId")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(253)
                        .HasColumnType("nvarchar(253)");

                    b.HasKey("Id");

                    b.HasIndex("ApplicationInstanceId");

                    b.HasIndex("DeploymentId");

                    b.ToTable("DesiredResources", "Observability");
                });

            modelBuilder.Entity("Octopus.Observability.Models.LiveResource", b =>
                {
                    // MachineId has no IsRequired, but as a primary key column it is non-null in
                    // the database.
                    b.Property<string>("MachineId")
                        .HasColumnType("nvarchar(450)");

                    b.Property<Guid>("Id")
                        .HasColumnType("uniqueidentifier");

                    b.Property<Guid>("ApplicationInstanceId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<byte[]>("DataVersion")
                        .IsConcurrencyToken()
                        .IsRequired()
                        .ValueGeneratedOnAddOrUpdate()
                        .HasColumnType("rowversion");

                    b.Property<string>("KubernetesNamespace")
                        .HasMaxLength(253)
                        .HasColumnType("nvarchar(253)");

                    b.Property<DateTimeOffset>("LastUpdated")
                        .HasColumnType("datetimeoffset");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(253)
                        .HasColumnType("nvarchar(253)");

                    b.Property<Guid?>("ParentResourceId")
                        .HasColumnType("uniqueidentifier");

                    // At this point live rows are unique per (MachineId, Id) alone. The same pair
                    // cannot appear under two application instances.
                    b.HasKey("MachineId", "Id");

                    // The key does not begin with ApplicationInstanceId, so the foreign key gets
                    // its own index here.
                    b.HasIndex("ApplicationInstanceId");

                    b.ToTable("LiveResources", "Observability");
                });

            modelBuilder.Entity("Octopus.Observability.Models.DesiredResource", b =>
                {
                    // The relationship is required and cascades, so deleting an
                    // ApplicationInstance removes its DesiredResources.
                    b.HasOne("Octopus.Observability.Models.ApplicationInstance", null)
                        .WithMany("DesiredResources")
                        .HasForeignKey("ApplicationInstanceId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    // The owned GroupVersionKind shares the DesiredResources table. Its
                    // DesiredResourceId key is the owner's Id column.
                    b.OwnsOne("Octopus.Observability.Models.GroupVersionKind", "GroupVersionKind", b1 =>
                        {
                            b1.Property<Guid>("DesiredResourceId")
                                .HasColumnType("uniqueidentifier");

                            b1.Property<string>("Group")
                                .IsRequired()
                                .HasMaxLength(253)
                                .HasColumnType("nvarchar(253)");

                            b1.Property<string>("Kind")
                                .IsRequired()
                                .HasMaxLength(253)
                                .HasColumnType("nvarchar(253)");

                            b1.Property<string>("Version")
                                .IsRequired()
                                .HasMaxLength(253)
                                .HasColumnType("nvarchar(253)");

                            b1.HasKey("DesiredResourceId");

                            b1.ToTable("DesiredResources", "Observability");

                            b1.WithOwner()
                                .HasForeignKey("DesiredResourceId");
                        });

                    b.Navigation("GroupVersionKind")
                        .IsRequired();
                });

            modelBuilder.Entity("Octopus.Observability.Models.LiveResource", b =>
                {
                    // The same cascade rule applies to LiveResources. The foreign key is
                    // ApplicationInstanceId even though it is not part of the key at this point.
                    b.HasOne("Octopus.Observability.Models.ApplicationInstance", null)
                        .WithMany("LiveResources")
                        .HasForeignKey("ApplicationInstanceId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.OwnsOne("Octopus.Observability.Models.GroupVersionKind", "GroupVersionKind", b1 =>
                        {
                            // The owned type's shadow key copies the owner's two key columns, so
                            // both types map onto the same physical LiveResources columns.
                            b1.Property<string>("LiveResourceMachineId")
                                .HasColumnType("nvarchar(450)");

                            b1.Property<Guid>("LiveResourceId")
                                .HasColumnType("uniqueidentifier");

                            b1.Property<string>("Group")
                                .IsRequired()
                                .HasMaxLength(253)
                                .HasColumnType("nvarchar(253)");

                            b1.Property<string>("Kind")
                                .IsRequired()
                                .HasMaxLength(253)
                                .HasColumnType("nvarchar(253)");

                            b1.Property<string>("Version")
                                .IsRequired()
                                .HasMaxLength(253)
                                .HasColumnType("nvarchar(253)");

                            // The owned key must match the owner's (MachineId, Id) key column for
                            // column. If the owner key changes, these keys must change with it.
                            b1.HasKey("LiveResourceMachineId", "LiveResourceId");

                            b1.ToTable("LiveResources", "Observability");

                            b1.WithOwner()
                                .HasForeignKey("LiveResourceMachineId", "LiveResourceId");
                        });

                    // ResourceStatus is also stored in LiveResources, keyed and linked to its
                    // owner in the same way as GroupVersionKind.
                    b.OwnsOne("Octopus.Observability.Models.ResourceStatus", "Status", b1 =>
                        {
                            b1.Property<string>("LiveResourceMachineId")
                                .HasColumnType("nvarchar(450)");

                            b1.Property<Guid>("LiveResourceId")
                                .HasColumnType("uniqueidentifier");

                            b1.Property<string>("Message")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            b1.Property<int>("StatusCode")
                                .HasColumnType("int");

                            b1.HasKey("LiveResourceMachineId", "LiveResourceId");

                            b1.ToTable("LiveResources", "Observability");

                            b1.WithOwner()
                                .HasForeignKey("LiveResourceMachineId", "LiveResourceId");
                        });

                    // Both owned navigations are required, so saving a LiveResource without a
                    // GroupVersionKind or Status is rejected.
                    b.Navigation("GroupVersionKind")
                        .IsRequired();

                    b.Navigation("Status")
                        .IsRequired();
                });

            // This declares the DesiredResources and LiveResources collections that the two
            // WithMany calls above point back to.
            modelBuilder.Entity("Octopus.Observability.Models.ApplicationInstance", b =>
                {
                    b.Navigation("DesiredResources");

                    b.Navigation("LiveResources");
                });
#pragma warning restore 612, 618
        }
    }
}
