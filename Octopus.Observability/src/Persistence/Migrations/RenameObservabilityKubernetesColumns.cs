/*
 * An Entity Framework Core migration for the SQL Server "Observability" schema. Up renames the
 * owned GroupVersionResource columns of LiveResources and DesiredResources to GroupVersionKind
 * names and renames DesiredResources.DeploymentId to ServerTaskId. It also narrows
 * LiveResources.MachineId so that MachineId can join Id in a composite primary key, and it makes
 * KubernetesNamespace nullable in both tables. Down undoes these steps, again dropping the key
 * before the column change and re-adding it afterwards. BuildTargetModel records the model as it
 * stands once Up has run, and EF compares later model changes against it.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Octopus.Observability.Persistence.Migrations
{
    /// <summary>
    /// The context type binds this migration to ObservabilityDbContext. EF sorts migration ids as
    /// strings to decide the order in which migrations run.
    /// </summary>
    [DbContext(typeof(ObservabilityDbContext))]
    [Migration("20240902053830_RenameObservabilityKubernetesColumns")]
    public class RenameObservabilityKubernetesColumns : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The key is dropped first because the new key includes MachineId. MachineId can only
            // become a key column after the narrowing from nvarchar(max) further down, since SQL
            // Server cannot use a max-length column in an index key.
            migrationBuilder.DropPrimaryKey(
                name: "PK_LiveResources",
                table: "LiveResources",
                schema: "Observability");

            // Renaming keeps the existing data. The "GroupVersionKind_" prefix is the column name
            // EF derives for the owned GroupVersionKind navigation in the target model.
            migrationBuilder.RenameColumn(
                name: "GroupVersionResource_Version",
                table: "LiveResources",
                newName: "GroupVersionKind_Version",
                schema: "Observability");

            migrationBuilder.RenameColumn(
                name: "GroupVersionResource_Group",
                table: "LiveResources",
                newName: "GroupVersionKind_Group",
                schema: "Observability");

            // Only the name changes from Resource to Kind. Values already stored are carried over
            // as they are, with no conversion.
            migrationBuilder.RenameColumn(
                name: "GroupVersionResource_Resource",
                table: "LiveResources",
                newName: "GroupVersionKind_Kind",
                schema: "Observability");

            migrationBuilder.RenameColumn(
                name: "GroupVersionResource_Version",
                table: "DesiredResources",
                newName: "GroupVersionKind_Version",
                schema: "Observability");

            migrationBuilder.RenameColumn(
                name: "GroupVersionResource_Group",
                table: "DesiredResources",
                newName: "GroupVersionKind_Group",
                schema: "Observability");

            migrationBuilder.RenameColumn(
                name: "GroupVersionResource_Resource",
                table: "DesiredResources",
                newName: "GroupVersionKind_Kind",
                schema: "Observability");

            // The column's type and nullability stay as they were. The target model maps
            // ServerTaskId as an optional nvarchar(max).
            migrationBuilder.RenameColumn(
                name: "DeploymentId",
                table: "DesiredResources",
                newName: "ServerTaskId",
                schema: "Observability");

            // nvarchar(450) is 900 bytes, which is SQL Server's index key size limit. If any
            // existing MachineId is longer than 450 characters, SQL Server rejects this change
            // instead of truncating the value.
            migrationBuilder.AlterColumn<string>(
                name: "MachineId",
                table: "LiveResources",
                type: "nvarchar(450)",
                schema: "Observability",
                nullable: false,
                oldClrType: typeof(string),
                oldType: "nvarchar(max)");

            // Type and length are unchanged, so only nullability changes here. The old column was
            // NOT NULL, and from now on a resource may have no namespace.
            migrationBuilder.AlterColumn<string>(
                name: "KubernetesNamespace",
                table: "LiveResources",
                type: "nvarchar(253)",
                maxLength: 253,
                schema: "Observability",
                nullable: true,
                oldClrType: typeof(string),
                oldType: "nvarchar(253)",
                oldMaxLength: 253);

            migrationBuilder.AlterColumn<string>(
                name: "KubernetesNamespace",
                table: "DesiredResources",
                type: "nvarchar(253)",
                maxLength: 253,
                schema: "Observability",
                nullable: true,
                oldClrType: typeof(string),
                oldType: "nvarchar(253)",
                oldMaxLength: 253);

            // The column order MachineId then Id matches HasKey in the target model and the owned
            // GroupVersionKind key. Because Id was unique by itself before this step, every
            // (MachineId, Id) pair is already unique, so adding the key cannot fail on duplicates.
            migrationBuilder.AddPrimaryKey(
                name: "PK_LiveResources",
                table: "LiveResources",
                columns: new[] { "MachineId", "Id" },
                schema: "Observability");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // This mirrors Up. The composite key has to go before MachineId can be widened back to
            // nvarchar(max).
            migrationBuilder.DropPrimaryKey(
                name: "PK_LiveResources",
                table: "LiveResources",
                schema: "Observability");

            // The renames touch separate columns, so their order here does not matter, even though
            // the DesiredResources renames run in a different order than in Up.
            migrationBuilder.RenameColumn(
                name: "GroupVersionKind_Version",
                table: "LiveResources",
                newName: "GroupVersionResource_Version",
                schema: "Observability");

            migrationBuilder.RenameColumn(
                name: "GroupVersionKind_Group",
                table: "LiveResources",
                newName: "GroupVersionResource_Group",
                schema: "Observability");

            migrationBuilder.RenameColumn(
                name: "GroupVersionKind_Kind",
                table: "LiveResources",
                newName: "GroupVersionResource_Resource",
                schema: "Observability");

            migrationBuilder.RenameColumn(
                name: "GroupVersionKind_Version",
                table: "DesiredResources",
                newName: "GroupVersionResource_Version",
                schema: "Observability");

            migrationBuilder.RenameColumn(
                name: "GroupVersionKind_Group",
                table: "DesiredResources",
                newName: "GroupVersionResource_Group",
                schema: "Observability");

            migrationBuilder.RenameColumn(
                name: "ServerTaskId",
                table: "DesiredResources",
                newName: "DeploymentId",
                schema: "Observability");

            migrationBuilder.RenameColumn(
                name: "GroupVersionKind_Kind",
                table: "DesiredResources",
                newName: "GroupVersionResource_Resource",
                schema: "Observability");

            // The column becomes required again, and the empty-string default supplies its
            // fallback value. After a round trip through Up and Down, a null namespace that gets
            // filled from this default can no longer be told apart from an empty one.
            migrationBuilder.AlterColumn<string>(
                name: "KubernetesNamespace",
                table: "LiveResources",
                type: "nvarchar(253)",
                maxLength: 253,
                schema: "Observability",
                nullable: false,
                defaultValue: "",
                oldClrType: typeof(string),
                oldType: "nvarchar(253)",
                oldMaxLength: 253,
                oldNullable: true);

            // Widening to nvarchar(max) cannot truncate any value. It is only allowed because the
            // key that included MachineId was dropped at the start of Down.
            migrationBuilder.AlterColumn<string>(
                name: "MachineId",
                table: "LiveResources",
                type: "nvarchar(max)",
                schema: "Observability",
                nullable: false,
                oldClrType: typeof(string),
                oldType: "nvarchar(450)");

            migrationBuilder.AlterColumn<string>(
                name: "KubernetesNamespace",
                table: "DesiredResources",
                type: "nvarchar(253)",
                maxLength: 253,
                schema: "Observability",
                nullable: false,
                defaultValue: "",
                oldClrType: typeof(string),
                oldType: "nvarchar(253)",
                oldMaxLength: 253,
                oldNullable: true);

            // This restores the single-column key on Id. It fails if rows added after Up share an
            // Id across machines. For example, rows (m1, X) and (m2, X) are valid under the
            // composite key but collide on Id X here.
            migrationBuilder.AddPrimaryKey(
                name: "PK_LiveResources",
                table: "LiveResources",
                column: "Id",
                schema: "Observability");
        }

        /// <inheritdoc />
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
            // 128 is SQL Server's identifier length limit, and EF uses it when it generates names
            // for keys, indexes and constraints.
            modelBuilder
                .HasDefaultSchema("Observability")
                .HasAnnotation("ProductVersion", "8.0.8")
                .HasAnnotation("Relational:MaxIdentifierLength", 128);

            // This makes identity columns the default strategy for generated integer keys. Every
            // key in this model is a Guid or a string.
            SqlServerModelBuilderExtensions.UseIdentityColumns(modelBuilder);

            // Entity types are referred to by name, so this model does not depend on the current
            // CLR classes.
            modelBuilder.Entity("Octopus.Observability.Models.ApplicationInstance", b =>
            {
                b.Property<Guid>("Id")
                    .HasColumnType("uniqueidentifier");

                // SQL Server changes a rowversion value on every write. EF adds it to the WHERE
                // clause of its UPDATE and DELETE statements and throws a concurrency exception
                // when no row matches.
                b.Property<byte[]>("DataVersion")
                    .IsConcurrencyToken()
                    .IsRequired()
                    .ValueGeneratedOnAddOrUpdate()
                    .HasColumnType("rowversion");

                b.Property<string>("EnvironmentId")
                    .IsRequired()
                    .HasColumnType("nvarchar(max)");

                b.Property<DateTimeOffset>("LastUpdated")
                    .HasColumnType("datetimeoffset");

                b.Property<string>("ProjectId")
                    .IsRequired()
                    .HasColumnType("nvarchar(max)");

                b.Property<string>("SpaceId")
                    .IsRequired()
                    .HasColumnType("nvarchar(max)");

                b.Property<int>("Status")
                    .HasColumnType("int");

                // Without IsRequired, TenantId is nullable, unlike the other id strings of this
                // entity.
                b.Property<string>("TenantId")
                    .HasColumnType("nvarchar(max)");

                b.HasKey("Id");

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

                // This column has no IsRequired, which matches the nullable KubernetesNamespace
                // columns that Up produces.
                b.Property<string>("KubernetesNamespace")
                    .HasMaxLength(253)
                    .HasColumnType("nvarchar(253)");

                b.Property<DateTimeOffset>("LastUpdated")
                    .HasColumnType("datetimeoffset");

                // DesiredResources still has a key on Id alone, so its MachineId stays
                // nvarchar(max) and is not narrowed.
                b.Property<string>("MachineId")
                    .IsRequired()
                    .HasColumnType("nvarchar(max)");

                b.Property<string>("Name")
                    .IsRequired()
                    .HasMaxLength(253)
                    .HasColumnType("nvarchar(253)");

                b.Property<string>("ServerTaskId")
                    .HasColumnType("nvarchar(max)");

                b.HasKey("Id");

                b.HasIndex("ApplicationInstanceId");

                b.ToTable("DesiredResources", "Observability");
            });

            modelBuilder.Entity("Octopus.Observability.Models.LiveResource", b =>
            {
                // MachineId is nvarchar(450) here because it is the first column of the composite
                // key declared below.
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

                b.Property<int>("Status")
                    .HasColumnType("int");

                // Key order (MachineId, Id) must match the PK_LiveResources definition in Up and
                // the owned type's foreign key.
                b.HasKey("MachineId", "Id");

                b.HasIndex("ApplicationInstanceId");

                b.ToTable("LiveResources", "Observability");
            });

            modelBuilder.Entity("Octopus.Observability.Models.DesiredResource", b =>
            {
                // Cascade delete means that deleting an ApplicationInstance also deletes its
                // DesiredResources. The null argument means there is no navigation back from
                // DesiredResource to its ApplicationInstance.
                b.HasOne("Octopus.Observability.Models.ApplicationInstance", null)
                    .WithMany("DesiredResources")
                    .HasForeignKey("ApplicationInstanceId")
                    .OnDelete(DeleteBehavior.Cascade)
                    .IsRequired();

                // The owned type is stored in the owner's own DesiredResources table. That is why
                // its Group, Kind and Version appear as prefixed columns there rather than in a
                // separate table.
                b.OwnsOne("Octopus.Observability.Models.GroupVersionKind", "GroupVersionKind", b1 =>
                {
                    // This is a shadow key for the owned type. It maps to the owner's Id and is
                    // not a separate column.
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

                    // Keying the owned entity on the owner's key allows exactly one
                    // GroupVersionKind per DesiredResource.
                    b1.HasKey("DesiredResourceId");

                    b1.ToTable("DesiredResources", "Observability");

                    b1.WithOwner()
                        .HasForeignKey("DesiredResourceId");
                });

                // A required navigation keeps the three GroupVersionKind columns non-nullable in
                // the shared table.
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
                    // The owned key has two parts because it has to repeat the LiveResource key,
                    // including MachineId at the same nvarchar(450) type.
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

                    // The owned type's key and the foreign key at the end of this block have the
                    // same column order as the owner's composite key.
                    b1.HasKey("LiveResourceMachineId", "LiveResourceId");

                    b1.ToTable("LiveResources", "Observability");

                    b1.WithOwner()
                        .HasForeignKey("LiveResourceMachineId", "LiveResourceId");
                });

                b.Navigation("GroupVersionKind")
                    .IsRequired();
            });

            // Navigations of the principal entity are declared last, after both dependent
            // relationships have been configured.
            modelBuilder.Entity("Octopus.Observability.Models.ApplicationInstance", b =>
            {
                b.Navigation("DesiredResources");

                b.Navigation("LiveResources");
            });
        }
    }
}
