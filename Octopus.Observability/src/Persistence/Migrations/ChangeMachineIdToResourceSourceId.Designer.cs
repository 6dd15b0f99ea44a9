#pragma warning disable 219, 612, 618
#nullable disable

using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;

namespace Octopus.Observability.Persistence.Migrations
{
    [DbContext(typeof(ObservabilityDbContext))]
    [Migration("20251022012807_ChangeMachineIdToResourceSourceId")]
    public class ChangeMachineIdToResourceSourceId : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.RenameColumn(
                name: "MachineId",
                schema: "Observability",
                table: "DesiredResources",
                newName: "ResourceSourceId");

            migrationBuilder.RenameColumn(
                name: "MachineId",
                schema: "Observability",
                table: "ChildKubernetesMonitoredResources",
                newName: "ResourceSourceId");

            migrationBuilder.RenameIndex(
                name: "IX_ChildKubernetesMonitoredResources_ApplicationInstanceId_MachineId",
                schema: "Observability",
                table: "ChildKubernetesMonitoredResources",
                newName: "IX_ChildKubernetesMonitoredResources_ApplicationInstanceId_ResourceSourceId");

            migrationBuilder.RenameColumn(
                name: "MachineId",
                schema: "Observability",
                table: "AppliedKubernetesMonitoredResources",
                newName: "ResourceSourceId");
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.RenameColumn(
                name: "ResourceSourceId",
                schema: "Observability",
                table: "DesiredResources",
                newName: "MachineId");

            migrationBuilder.RenameColumn(
                name: "ResourceSourceId",
                schema: "Observability",
                table: "ChildKubernetesMonitoredResources",
                newName: "MachineId");

            migrationBuilder.RenameIndex(
                name: "IX_ChildKubernetesMonitoredResources_ApplicationInstanceId_ResourceSourceId",
                schema: "Observability",
                table: "ChildKubernetesMonitoredResources",
                newName: "IX_ChildKubernetesMonitoredResources_ApplicationInstanceId_MachineId");

            migrationBuilder.RenameColumn(
                name: "ResourceSourceId",
                schema: "Observability",
                table: "AppliedKubernetesMonitoredResources",
                newName: "MachineId");
        }

        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
#pragma warning disable 612, 618
            modelBuilder.HasDefaultSchema("Observability")
                .HasAnnotation("ProductVersion", "8.0.20")
                .HasAnnotation("Relational:MaxIdentifierLength", 128);

            SqlServerModelBuilderExtensions.UseIdentityColumns(modelBuilder);

            modelBuilder.Entity("Octopus.Observability.Models.ApplicationInstance", b =>
                {
                    b.Property<Guid>("Id")
                        .HasColumnType("uniqueidentifier");

                    b.Property<byte[]>("DataVersion")
                        .IsConcurrencyToken()
                        .IsRequired()
                        .ValueGeneratedOnAddOrUpdate()
                        .HasColumnType("rowversion");

                    b.Property<string>("DeploymentStatus")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    b.Property<string>("EnvironmentId")
                        .IsRequired()
                        .HasColumnType("nvarchar(450)");

                    b.Property<bool>("IsDeleting")
                        .HasColumnType("bit");

                    b.Property<DateTimeOffset>("LastUpdated")
                        .HasColumnType("datetimeoffset");

                    b.Property<string>("ProjectId")
                        .IsRequired()
                        .HasColumnType("nvarchar(450)");

                    b.Property<string>("SpaceId")
                        .IsRequired()
                        .HasColumnType("nvarchar(450)");

                    b.Property<string>("TenantId")
                        .HasColumnType("nvarchar(450)");

                    b.HasKey("Id");

                    b.HasIndex("SpaceId", "ProjectId", "TenantId", "EnvironmentId")
                        .IsUnique()
                        .HasFilter("[TenantId] IS NOT NULL");

                    b.ToTable("ApplicationInstances", "Observability");
                });

            modelBuilder.Entity("Octopus.Observability.Models.AppliedKubernetesMonitoredResource", b =>
                {
                    b.Property<Guid>("DesiredResourceId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<Guid>("ApplicationInstanceId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<string>("AppliedKubernetesMonitoredResourceType")
                        .IsRequired()
                        .HasMaxLength(34)
                        .HasColumnType("nvarchar(34)");

                    b.Property<byte[]>("DataVersion")
                        .IsConcurrencyToken()
                        .IsRequired()
                        .ValueGeneratedOnAddOrUpdate()
                        .HasColumnType("rowversion");

                    b.Property<DateTimeOffset>("LastUpdated")
                        .HasColumnType("datetimeoffset");

                    b.Property<string>("ResourceSourceId")
                        .IsRequired()
                        .HasMaxLength(50)
                        .HasColumnType("nvarchar(50)");

                    b.HasKey("DesiredResourceId");

                    b.HasIndex("ApplicationInstanceId");

                    b.ToTable("AppliedKubernetesMonitoredResources", "Observability");

                    b.HasDiscriminator<string>("AppliedKubernetesMonitoredResourceType").HasValue("AppliedKubernetesMonitoredResource");

                    b.UseTphMappingStrategy();
                });

            modelBuilder.Entity("Octopus.Observability.Models.ChildKubernetesMonitoredResource", b =>
                {
                    b.Property<Guid>("ApplicationInstanceId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<string>("ResourceSourceId")
                        .HasMaxLength(50)
                        .HasColumnType("nvarchar(50)");

                    b.Property<string>("SqlResourceKey")
                        .HasMaxLength(1015)
                        .IsUnicode(false)
                        .HasColumnType("varchar(1015)");

                    b.Property<byte[]>("DataVersion")
                        .IsConcurrencyToken()
                        .IsRequired()
                        .ValueGeneratedOnAddOrUpdate()
                        .HasColumnType("rowversion");

                    b.Property<Guid>("Id")
                        .HasColumnType("uniqueidentifier");

                    b.Property<string>("KubernetesNamespace")
                        .HasMaxLength(253)
                        .IsUnicode(false)
                        .HasColumnType("varchar(253)");

                    b.Property<DateTimeOffset>("LastUpdated")
                        .HasColumnType("datetimeoffset");

                    b.Property<Guid?>("ManifestId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(253)
                        .IsUnicode(false)
                        .HasColumnType("varchar(253)");

                    b.Property<Guid>("ParentResourceId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<Guid>("RootParentResourceId")
                        .HasColumnType("uniqueidentifier");

                    b.HasKey("ApplicationInstanceId", "ResourceSourceId", "SqlResourceKey");

                    SqlServerKeyBuilderExtensions.IsClustered(b.HasKey("ApplicationInstanceId", "ResourceSourceId", "SqlResourceKey"), false);

                    b.HasIndex("ApplicationInstanceId", "ResourceSourceId");

                    SqlServerIndexBuilderExtensions.IsClustered(b.HasIndex("ApplicationInstanceId", "ResourceSourceId"), true);

                    b.ToTable("ChildKubernetesMonitoredResources", "Observability");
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

                    b.Property<string>("KubernetesNamespace")
                        .HasMaxLength(253)
                        .IsUnicode(false)
                        .HasColumnType("varchar(253)");

                    b.Property<DateTimeOffset>("LastUpdated")
                        .HasColumnType("datetimeoffset");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(253)
                        .IsUnicode(false)
                        .HasColumnType("varchar(253)");

                    b.Property<string>("ResourceSourceId")
                        .IsRequired()
                        .HasMaxLength(50)
                        .HasColumnType("nvarchar(50)");

                    b.Property<string>("ResourceSourceType")
                        .IsRequired()
                        .HasMaxLength(21)
                        .HasColumnType("nvarchar(21)");

                    b.HasKey("Id");

                    b.ToTable("DesiredResources", "Observability");

                    b.HasDiscriminator<string>("ResourceSourceType").HasValue("DesiredResource");

                    b.UseTphMappingStrategy();
                });

            modelBuilder.Entity("Octopus.Observability.Models.KubernetesJsonPatch", b =>
                {
                    b.Property<Guid>("Id")
                        .HasColumnType("uniqueidentifier");

                    b.Property<byte[]>("DataVersion")
                        .IsConcurrencyToken()
                        .IsRequired()
                        .ValueGeneratedOnAddOrUpdate()
                        .HasColumnType("rowversion");

                    b.Property<byte[]>("JsonPatch")
                        .IsRequired()
                        .HasColumnType("varbinary(max)");

                    b.HasKey("Id");

                    b.ToTable("KubernetesJsonPatches", "Observability");
                });

            modelBuilder.Entity("Octopus.Observability.Models.KubernetesManifest", b =>
                {
                    b.Property<Guid>("Id")
                        .HasColumnType("uniqueidentifier");

                    b.Property<byte[]>("DataVersion")
                        .IsConcurrencyToken()
                        .IsRequired()
                        .ValueGeneratedOnAddOrUpdate()
                        .HasColumnType("rowversion");

                    b.Property<byte[]>("Manifest")
                        .IsRequired()
                        .HasColumnType("varbinary(max)");

                    b.HasKey("Id");

                    b.ToTable("KubernetesManifests", "Observability");
                });

            modelBuilder.Entity("Octopus.Observability.Models.KnownKubernetesMonitoredResource", b =>
                {
                    b.HasBaseType("Octopus.Observability.Models.AppliedKubernetesMonitoredResource");

                    b.Property<string>("KubernetesNamespace")
                        .HasMaxLength(253)
                        .IsUnicode(false)
                        .HasColumnType("varchar(253)");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(253)
                        .IsUnicode(false)
                        .HasColumnType("varchar(253)");

                    b.HasDiscriminator().HasValue("KnownKubernetesMonitoredResource");
                });

            modelBuilder.Entity("Octopus.Observability.Models.UnknownKubernetesMonitoredResource", b =>
                {
                    b.HasBaseType("Octopus.Observability.Models.AppliedKubernetesMonitoredResource");

                    b.HasDiscriminator().HasValue("Unknown");
                });

            modelBuilder.Entity("Octopus.Observability.Models.ArgoCDDesiredResource", b =>
                {
                    b.HasBaseType("Octopus.Observability.Models.DesiredResource");

                    b.HasDiscriminator().HasValue("ArgoCDInstance");
                });

            modelBuilder.Entity("Octopus.Observability.Models.KubernetesDesiredResource", b =>
                {
                    b.HasBaseType("Octopus.Observability.Models.DesiredResource");

                    b.Property<string>("DeploymentId")
                        .IsRequired()
                        .HasMaxLength(50)
                        .HasColumnType("nvarchar(50)");

                    b.HasIndex("ApplicationInstanceId");

                    b.HasIndex("DeploymentId");

                    b.HasDiscriminator().HasValue("KubernetesMonitor");
                });

            modelBuilder.Entity("Octopus.Observability.Models.MissingKubernetesMonitoredResource", b =>
                {
                    b.HasBaseType("Octopus.Observability.Models.KnownKubernetesMonitoredResource");

                    b.HasDiscriminator().HasValue("Missing");
                });

            modelBuilder.Entity("Octopus.Observability.Models.PresentKubernetesMonitoredResource", b =>
                {
                    b.HasBaseType("Octopus.Observability.Models.KnownKubernetesMonitoredResource");

                    b.Property<Guid>("Id")
                        .HasColumnType("uniqueidentifier");

                    b.Property<Guid?>("JsonPatchId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<Guid?>("ManifestId")
                        .HasColumnType("uniqueidentifier");

                    b.HasDiscriminator().HasValue("Present");
                });

            modelBuilder.Entity("Octopus.Observability.Models.AppliedKubernetesMonitoredResource", b =>
                {
                    b.HasOne("Octopus.Observability.Models.ApplicationInstance", null)
                        .WithMany()
                        .HasForeignKey("ApplicationInstanceId")
                        .OnDelete(DeleteBehavior.Restrict)
                        .IsRequired();

                    b.HasOne("Octopus.Observability.Models.KubernetesDesiredResource", null)
                        .WithOne()
                        .HasForeignKey("Octopus.Observability.Models.AppliedKubernetesMonitoredResource", "DesiredResourceId")
                        .OnDelete(DeleteBehavior.Restrict)
                        .IsRequired();

                    b.OwnsOne("Octopus.Observability.Models.HealthStatus", "HealthStatus", b1 =>
                        {
                            b1.Property<Guid>("AppliedKubernetesMonitoredResourceDesiredResourceId")
                                .HasColumnType("uniqueidentifier");

                            b1.Property<string>("Code")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            b1.Property<string>("Message")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            b1.HasKey("AppliedKubernetesMonitoredResourceDesiredResourceId");

                            b1.ToTable("AppliedKubernetesMonitoredResources", "Observability");

                            b1.WithOwner()
                                .HasForeignKey("AppliedKubernetesMonitoredResourceDesiredResourceId");
                        });

                    b.OwnsOne("Octopus.Observability.Models.SyncStatus", "SyncStatus", b1 =>
                        {
                            b1.Property<Guid>("AppliedKubernetesMonitoredResourceDesiredResourceId")
                                .HasColumnType("uniqueidentifier");

                            b1.Property<string>("Code")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            b1.Property<string>("Message")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            b1.HasKey("AppliedKubernetesMonitoredResourceDesiredResourceId");

                            b1.ToTable("AppliedKubernetesMonitoredResources", "Observability");

                            b1.WithOwner()
                                .HasForeignKey("AppliedKubernetesMonitoredResourceDesiredResourceId");
                        });

                    b.Navigation("HealthStatus")
                        .IsRequired();

                    b.Navigation("SyncStatus")
                        .IsRequired();
                });

            modelBuilder.Entity("Octopus.Observability.Models.ChildKubernetesMonitoredResource", b =>
                {
                    b.HasOne("Octopus.Observability.Models.ApplicationInstance", null)
                        .WithMany()
                        .HasForeignKey("ApplicationInstanceId")
                        .OnDelete(DeleteBehavior.Restrict)
                        .IsRequired();

                    b.OwnsOne("Octopus.Observability.Models.GroupVersionKind", "GroupVersionKind", b1 =>
                        {
                            b1.Property<Guid>("ChildKubernetesMonitoredResourceApplicationInstanceId")
                                .HasColumnType("uniqueidentifier");

                            b1.Property<string>("ChildKubernetesMonitoredResourceResourceSourceId")
                                .HasColumnType("nvarchar(50)");

                            b1.Property<string>("ChildKubernetesMonitoredResourceSqlResourceKey")
                                .HasColumnType("varchar(1015)");

                            b1.Property<string>("Group")
                                .IsRequired()
                                .HasMaxLength(253)
                                .IsUnicode(false)
                                .HasColumnType("varchar(253)");

                            b1.Property<string>("Kind")
                                .IsRequired()
                                .HasMaxLength(253)
                                .IsUnicode(false)
                                .HasColumnType("varchar(253)");

                            b1.Property<string>("Version")
                                .IsRequired()
                                .HasMaxLength(253)
                                .IsUnicode(false)
                                .HasColumnType("varchar(253)");

                            b1.HasKey("ChildKubernetesMonitoredResourceApplicationInstanceId", "ChildKubernetesMonitoredResourceResourceSourceId", "ChildKubernetesMonitoredResourceSqlResourceKey");

                            b1.ToTable("ChildKubernetesMonitoredResources", "Observability");

                            b1.WithOwner()
                                .HasForeignKey("ChildKubernetesMonitoredResourceApplicationInstanceId", "ChildKubernetesMonitoredResourceResourceSourceId", "ChildKubernetesMonitoredResourceSqlResourceKey");
                        });

                    b.OwnsOne("Octopus.Observability.Models.HealthStatus", "HealthStatus", b1 =>
                        {
                            b1.Property<Guid>("ChildKubernetesMonitoredResourceApplicationInstanceId")
                                .HasColumnType("uniqueidentifier");

                            b1.Property<string>("ChildKubernetesMonitoredResourceResourceSourceId")
                                .HasColumnType("nvarchar(50)");

                            b1.Property<string>("ChildKubernetesMonitoredResourceSqlResourceKey")
                                .HasColumnType("varchar(1015)");

                            b1.Property<string>("Code")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            b1.Property<string>("Message")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            b1.HasKey("ChildKubernetesMonitoredResourceApplicationInstanceId", "ChildKubernetesMonitoredResourceResourceSourceId", "ChildKubernetesMonitoredResourceSqlResourceKey");

                            b1.ToTable("ChildKubernetesMonitoredResources", "Observability");

                            b1.WithOwner()
                                .HasForeignKey("ChildKubernetesMonitoredResourceApplicationInstanceId", "ChildKubernetesMonitoredResourceResourceSourceId", "ChildKubernetesMonitoredResourceSqlResourceKey");
                        });

                    b.Navigation("GroupVersionKind")
                        .IsRequired();

                    b.Navigation("HealthStatus")
                        .IsRequired();
                });

            modelBuilder.Entity("Octopus.Observability.Models.DesiredResource", b =>
                {
                    b.OwnsOne("Octopus.Observability.Models.GroupVersionKind", "GroupVersionKind", b1 =>
                        {
                            b1.Property<Guid>("DesiredResourceId")
                                .HasColumnType("uniqueidentifier");

                            b1.Property<string>("Group")
                                .IsRequired()
                                .HasMaxLength(253)
                                .IsUnicode(false)
                                .HasColumnType("varchar(253)");

                            b1.Property<string>("Kind")
                                .IsRequired()
                                .HasMaxLength(253)
                                .IsUnicode(false)
                                .HasColumnType("varchar(253)");

                            b1.Property<string>("Version")
                                .IsRequired()
                                .HasMaxLength(253)
                                .IsUnicode(false)
                                .HasColumnType("varchar(253)");

                            b1.HasKey("DesiredResourceId");

                            b1.ToTable("DesiredResources", "Observability");

                            b1.WithOwner()
                                .HasForeignKey("DesiredResourceId");
                        });

                    b.Navigation("GroupVersionKind")
                        .IsRequired();
                });

            modelBuilder.Entity("Octopus.Observability.Models.KnownKubernetesMonitoredResource", b =>
                {
                    b.OwnsOne("Octopus.Observability.Models.GroupVersionKind", "GroupVersionKind", b1 =>
                        {
                            b1.Property<Guid>("KnownKubernetesMonitoredResourceDesiredResourceId")
                                .HasColumnType("uniqueidentifier");

                            b1.Property<string>("Group")
                                .IsRequired()
                                .HasMaxLength(253)
                                .IsUnicode(false)
                                .HasColumnType("varchar(253)");

                            b1.Property<string>("Kind")
                                .IsRequired()
                                .HasMaxLength(253)
                                .IsUnicode(false)
                                .HasColumnType("varchar(253)");

                            b1.Property<string>("Version")
                                .IsRequired()
                                .HasMaxLength(253)
                                .IsUnicode(false)
                                .HasColumnType("varchar(253)");

                            b1.Property<byte[]>("_TableSharingConcurrencyTokenConvention_DataVersion")
                                .IsConcurrencyToken()
                                .IsRequired()
                                .ValueGeneratedOnAddOrUpdate()
                                .HasColumnType("rowversion")
                                .HasColumnName("DataVersion");

                            b1.HasKey("KnownKubernetesMonitoredResourceDesiredResourceId");

                            b1.ToTable("AppliedKubernetesMonitoredResources", "Observability");

                            b1.WithOwner()
                                .HasForeignKey("KnownKubernetesMonitoredResourceDesiredResourceId");
                        });

                    b.Navigation("GroupVersionKind")
                        .IsRequired();
                });

            modelBuilder.Entity("Octopus.Observability.Models.KubernetesDesiredResource", b =>
                {
                    b.HasOne("Octopus.Observability.Models.ApplicationInstance", null)
                        .WithMany("DesiredResources")
                        .HasForeignKey("ApplicationInstanceId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();
                });

            modelBuilder.Entity("Octopus.Observability.Models.ApplicationInstance", b =>
                {
                    b.Navigation("DesiredResources");
                });
#pragma warning restore 612, 618
        }
    }
}
#pragma warning restore 219, 612, 618
