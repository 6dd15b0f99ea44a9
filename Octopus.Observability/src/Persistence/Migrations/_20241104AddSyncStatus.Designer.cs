using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Octopus.Observability.Persistence.Migrations;

#nullable disable

namespace Octopus.Observability.Persistence.Migrations
{
    [DbContext(typeof(ObservabilityDbContext))]
    [Migration("20241104015135_20241104AddSyncStatus")]
    public partial class _20241104AddSyncStatus : Migration
    {
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
#pragma warning disable 612, 618
            modelBuilder
                .HasDefaultSchema("Observability")
                .HasAnnotation("ProductVersion", "8.0.10")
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
                b.Property<Guid>("ApplicationInstanceId")
                    .HasColumnType("uniqueidentifier");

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

                b.HasKey("ApplicationInstanceId", "MachineId", "Id");

                b.ToTable("LiveResources", "Observability");
            });

            modelBuilder.Entity("Octopus.Observability.Models.DesiredResource", b =>
            {
                b.HasOne("Octopus.Observability.Models.ApplicationInstance", null)
                    .WithMany("DesiredResources")
                    .HasForeignKey("ApplicationInstanceId")
                    .OnDelete(DeleteBehavior.Cascade)
                    .IsRequired();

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
                b.HasOne("Octopus.Observability.Models.ApplicationInstance", null)
                    .WithMany("LiveResources")
                    .HasForeignKey("ApplicationInstanceId")
                    .OnDelete(DeleteBehavior.Cascade)
                    .IsRequired();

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

                        b1.HasKey("LiveResourceApplicationInstanceId", "LiveResourceMachineId", "LiveResourceId");

                        b1.ToTable("LiveResources", "Observability");

                        b1.WithOwner()
                            .HasForeignKey("LiveResourceApplicationInstanceId", "LiveResourceMachineId", "LiveResourceId");
                    });

                b.OwnsOne("Octopus.Observability.Models.ResourceStatus", "Status", b1 =>
                    {
                        b1.Property<Guid>("LiveResourceApplicationInstanceId")
                            .HasColumnType("uniqueidentifier");

                        b1.Property<string>("LiveResourceMachineId")
                            .HasColumnType("nvarchar(450)");

                        b1.Property<Guid>("LiveResourceId")
                            .HasColumnType("uniqueidentifier");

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

                b.OwnsOne("Octopus.Observability.Models.SyncStatus", "SyncStatus", b1 =>
                    {
                        b1.Property<Guid>("LiveResourceApplicationInstanceId")
                            .HasColumnType("uniqueidentifier");

                        b1.Property<string>("LiveResourceMachineId")
                            .HasColumnType("nvarchar(450)");

                        b1.Property<Guid>("LiveResourceId")
                            .HasColumnType("uniqueidentifier");

                        b1.Property<string>("Message")
                            .IsRequired()
                            .HasColumnType("nvarchar(max)");

                        b1.Property<int>("SyncStatusCode")
                            .HasColumnType("int");

                        b1.HasKey("LiveResourceApplicationInstanceId", "LiveResourceMachineId", "LiveResourceId");

                        b1.ToTable("LiveResources", "Observability");

                        b1.WithOwner()
                            .HasForeignKey("LiveResourceApplicationInstanceId", "LiveResourceMachineId", "LiveResourceId");
                    });

                b.Navigation("GroupVersionKind")
                    .IsRequired();

                b.Navigation("Status")
                    .IsRequired();

                b.Navigation("SyncStatus")
                    .IsRequired();
            });

            modelBuilder.Entity("Octopus.Observability.Models.ApplicationInstance", b =>
            {
                b.Navigation("DesiredResources");

                b.Navigation("LiveResources");
            });
#pragma warning restore 612, 618
        }
    }
}
