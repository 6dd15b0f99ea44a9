/*
 * Alters the primary key of the LiveResources table so that it also includes
 * ApplicationInstanceId. Up drops the old key and the single-column ApplicationInstanceId index,
 * then builds the three-column key. Down undoes those steps in reverse order. BuildTargetModel
 * describes the full schema as it stands after Up has run, so EF Core can compare later model
 * changes against it. In that model, the key columns of LiveResources are repeated in both owned
 * types that share the table.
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
    [Migration("20240923013530_AddApplicationInstanceIdToLiveResourcePKey")]
    public class AddApplicationInstanceIdToLiveResourcePKey : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // A table can have only one primary key, and the new key reuses this name, so the old
            // key has to be dropped before AddPrimaryKey below.
            migrationBuilder.DropPrimaryKey(
                name: "PK_LiveResources",
                schema: "Observability",
                table: "LiveResources");

            // The new key starts with ApplicationInstanceId, so it can serve lookups on that
            // column alone. The target model below declares no separate index on LiveResources for
            // it.
            migrationBuilder.DropIndex(
                name: "IX_LiveResources_ApplicationInstanceId",
                schema: "Observability",
                table: "LiveResources");

            // Rows are now unique per (ApplicationInstanceId, MachineId, Id). So the same
            // MachineId and Id can appear once under each application instance. For example, (A,
            // m1, x) and (B, m1, x) can both exist.
            migrationBuilder.AddPrimaryKey(
                name: "PK_LiveResources",
                schema: "Observability",
                table: "LiveResources",
                columns: new[] { "ApplicationInstanceId", "MachineId", "Id" });
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping comes first for the same reason as in Up: the narrower key reuses the
            // constraint name.
            migrationBuilder.DropPrimaryKey(
                name: "PK_LiveResources",
                schema: "Observability",
                table: "LiveResources");

            // This fails if any rows differ only in ApplicationInstanceId. For example, (A, m1, x)
            // and (B, m1, x) collide on (m1, x). Such rows must be removed before rolling back.
            migrationBuilder.AddPrimaryKey(
                name: "PK_LiveResources",
                schema: "Observability",
                table: "LiveResources",
                columns: new[] { "MachineId", "Id" });

            // This restores the standalone index that Up dropped, because the two-column key no
            // longer begins with ApplicationInstanceId.
            migrationBuilder.CreateIndex(
                name: "IX_LiveResources_ApplicationInstanceId",
                schema: "Observability",
                table: "LiveResources",
                column: "ApplicationInstanceId");
        }

        /// <inheritdoc />
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
            // Entities without an explicit schema go to Observability. The 128 limit matches SQL
            // Server's identifier length, and EF Core shortens longer generated names to fit.
            modelBuilder
                .HasDefaultSchema("Observability")
                .HasAnnotation("ProductVersion", "8.0.8")
                .HasAnnotation("Relational:MaxIdentifierLength", 128);

            // Identity columns only apply to integer keys. Every key in this model is a Guid or a
            // string.
            SqlServerModelBuilderExtensions.UseIdentityColumns(modelBuilder);

            modelBuilder.Entity("Octopus.Observability.Models.ApplicationInstance", b =>
                {
                    b.Property<Guid>("Id")
                        .HasColumnType("uniqueidentifier");

                    // SQL Server's rowversion changes on every insert and update. As a concurrency
                    // token, EF Core adds it to the WHERE clause of updates and deletes. A stale
                    // value matches no row and raises a concurrency exception.
                    b.Property<byte[]>("DataVersion")
                        .IsConcurrencyToken()
                        .IsRequired()
                        .ValueGeneratedOnAddOrUpdate()
                        .HasColumnType("rowversion");

                    // 450 characters of nvarchar is 900 bytes, which is within SQL Server's index
                    // key size limit. That lets this column sit in the unique index below.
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

                    // The filter leaves rows with a null TenantId out of the uniqueness check. So
                    // several untenanted instances may share the same Space, Project and
                    // Environment, while tenanted ones may not.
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

                    b.Property<string>("DeploymentId")
                        .IsRequired()
                        .HasMaxLength(50)
                        .HasColumnType("nvarchar(50)");

                    b.Property<string>("KubernetesNamespace")
                        .HasMaxLength(253)
                        .HasColumnType("nvarchar(253)");

                    b.Property<DateTimeOffset>("LastUpdated")
                        .HasColumnType("datetimeoffset");

                    // Unlike the LiveResources MachineId, this one is nvarchar(max). It appears in
                    // no key or index here, and nvarchar(max) cannot be an index key column in SQL
                    // Server.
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
                    // The three key columns are declared first and in key order, matching HasKey
                    // below.
                    b.Property<Guid>("ApplicationInstanceId")
                        .HasColumnType("uniqueidentifier");

                    // MachineId has no IsRequired, but as part of the primary key it is still
                    // non-null in the database.
                    b.Property<string>("MachineId")
                        .HasColumnType("nvarchar(450)");

                    b.Property<Guid>("Id")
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

                    // This is the composite key that Up creates; the former (MachineId, Id) key is
                    // gone.
                    b.HasKey("ApplicationInstanceId", "MachineId", "Id");

                    b.ToTable("LiveResources", "Observability");
                });

            modelBuilder.Entity("Octopus.Observability.Models.DesiredResource", b =>
                {
                    // The relationship is required with cascade delete, so deleting an
                    // ApplicationInstance also deletes its DesiredResources rows.
                    b.HasOne("Octopus.Observability.Models.ApplicationInstance", null)
                        .WithMany("DesiredResources")
                        .HasForeignKey("ApplicationInstanceId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    // The owned GroupVersionKind is stored in the DesiredResources table itself
                    // (table splitting). Its DesiredResourceId is the owner's Id column, not a
                    // separate column.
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

                    // A required owned navigation means every DesiredResource must carry a
                    // GroupVersionKind when it is saved.
                    b.Navigation("GroupVersionKind")
                        .IsRequired();
                });

            modelBuilder.Entity("Octopus.Observability.Models.LiveResource", b =>
                {
                    // Cascade delete here means removing an ApplicationInstance also removes its
                    // live rows. This works with ApplicationInstanceId now leading the primary
                    // key.
                    b.HasOne("Octopus.Observability.Models.ApplicationInstance", null)
                        .WithMany("LiveResources")
                        .HasForeignKey("ApplicationInstanceId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    // GroupVersionKind is split into the LiveResources table. Its key mirrors all
                    // three owner key columns, and these map onto the same physical columns.
                    b.OwnsOne("Octopus.Observability.Models.GroupVersionKind", "GroupVersionKind", b1 =>
                        {
                            b1.Property<Guid>("LiveResourceApplicationInstanceId")
                                .HasColumnType("uniqueidentifier");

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

                            // The owned key must match the owner's key exactly. Had it kept two
                            // columns, it would not line up with the three-column LiveResources
                            // key.
                            b1.HasKey("LiveResourceApplicationInstanceId", "LiveResourceMachineId", "LiveResourceId");

                            b1.ToTable("LiveResources", "Observability");

                            b1.WithOwner()
                                .HasForeignKey("LiveResourceApplicationInstanceId", "LiveResourceMachineId", "LiveResourceId");
                        });

                    // ResourceStatus is a second owned type on the same table, with the same
                    // three-column key and foreign key as GroupVersionKind.
                    b.OwnsOne("Octopus.Observability.Models.ResourceStatus", "Status", b1 =>
                        {
                            b1.Property<Guid>("LiveResourceApplicationInstanceId")
                                .HasColumnType("uniqueidentifier");

                            b1.Property<string>("LiveResourceMachineId")
                                .HasColumnType("nvarchar(450)");

                            b1.Property<Guid>("LiveResourceId")
                                .HasColumnType("uniqueidentifier");

                            // Message is required and unbounded, so every live resource row stores
                            // a status message, possibly long, inline.
                            b1.Property<string>("Message")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            b1.Property<int>("StatusCode")
                                .HasColumnType("int");

                            b1.HasKey("LiveResourceApplicationInstanceId", "LiveResourceMachineId", "LiveResourceId");

                            b1.ToTable("LiveResources", "Observability");

                            b1.WithOwner()
                                .HasForeignKey("LiveResourceApplicationInstanceId", "LiveResourceMachineId", "LiveResourceId");
                        });

                    // Both owned navigations are required, so a LiveResource must have both
                    // GroupVersionKind and Status set before it is saved.
                    b.Navigation("GroupVersionKind")
                        .IsRequired();

                    b.Navigation("Status")
                        .IsRequired();
                });

            // This names the collection navigations on ApplicationInstance that the two WithMany
            // calls above point back to.
            modelBuilder.Entity("Octopus.Observability.Models.ApplicationInstance", b =>
                {
                    b.Navigation("DesiredResources");

                    b.Navigation("LiveResources");
                });
#pragma warning restore 612, 618
        }
    }
}
