/*
 * Replaces the field-set schema with custom-field tables in three SQL batches. The first removes
 * the FieldSet, FieldSetValue and TenantFieldSetValue tables with their keys and indexes. The
 * second creates CustomField, CustomFieldValue and TenantCustomFieldValue, and the third indexes
 * the new tables. The batches run in that order because each one depends on what the one before it
 * left behind. Rows in the old tables are dropped, not copied, and the export-set step does
 * nothing, so only the database changes.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;
using Octopus.Upgraders.UpgradeScripts;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0568CreateCustomFieldTables : UpgradeScript
{
    /// <summary>
    /// Left empty, so export sets pass through this upgrade unchanged.
    /// </summary>
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // All four foreign keys are dropped before any primary key, because SQL Server refuses to
        // drop a primary key or a table while a foreign key still references it. With those
        // references gone, the primary keys, indexes and tables can be removed without being
        // blocked. None of these drops uses IF EXISTS, so every named constraint, index and table
        // must be present when this runs.
        commandExecutor.ExecuteNonQuery(@"
                ALTER TABLE [dbo].[TenantFieldSetValue] DROP CONSTRAINT [FK_TenantFieldSetValue_FieldSet]
                ALTER TABLE [dbo].[TenantFieldSetValue] DROP CONSTRAINT [FK_TenantFieldSetValue_FieldSetValue]
                ALTER TABLE [dbo].[TenantFieldSetValue] DROP CONSTRAINT [FK_TenantFieldSetValue_Tenant] 
	            ALTER TABLE [dbo].[FieldSetValue] DROP CONSTRAINT [PK_FieldSetValue]
	            ALTER TABLE [dbo].[FieldSetValue] DROP CONSTRAINT [FK_FieldSetValue_FieldSet]
	            ALTER TABLE [dbo].[FieldSet] DROP CONSTRAINT [PK_FieldSet]
	            
                DROP INDEX [IX_FieldSet_SpaceId] ON [dbo].[FieldSet]
                DROP INDEX [IX_FieldSet_SpaceId_Scope_Type] ON [dbo].[FieldSet]
                DROP INDEX [IX_FieldSet_SpaceId_Scope] ON [dbo].[FieldSet]
                DROP INDEX [IX_FieldSet_SpaceId_Type] ON [dbo].[FieldSet]
                DROP INDEX [IX_FieldSetValue_FieldSetId] ON [dbo].[FieldSetValue]
                DROP INDEX [IX_TenantFieldSetValue_FieldSetId] ON [dbo].[TenantFieldSetValue]
                DROP INDEX [IX_TenantFieldSetValue_FieldSetValueId] ON [dbo].[TenantFieldSetValue]
                DROP INDEX [IX_TenantFieldSetValue_TenantId] ON [dbo].[TenantFieldSetValue]
                DROP INDEX [IX_TenantFieldSetValue_TenantId_FieldSetId] ON [dbo].[TenantFieldSetValue]
                DROP TABLE [dbo].[FieldSet]
                DROP TABLE [dbo].[FieldSetValue]
                DROP TABLE [dbo].[TenantFieldSetValue]
            ");

        // Tables are created parent first. CustomFieldValue references CustomField, and
        // TenantCustomFieldValue references both of them and the existing Tenant table, so Tenant
        // must already exist. UQ_CustomFieldNamePerSpace makes a name unique within a space. SQL
        // Server treats NULLs as equal in a unique constraint, so only one field with a given name
        // can have a NULL SpaceId. In TenantCustomFieldValue, both CustomFieldValueId and Value
        // are nullable, so the schema lets a row hold a predefined value reference, free text, or
        // neither.
        commandExecutor.ExecuteNonQuery(@"
                CREATE TABLE [dbo].[CustomField] (
                    [Id] [nvarchar](50) NOT NULL,
                    [SpaceId] [nvarchar](50) NULL,
                    [Name] [nvarchar](200) NOT NULL,
                    [Description] [nvarchar](max) NULL,
                    [Scopes] [nvarchar](200) NOT NULL,
                    [Type] [nvarchar](50) NULL,
                    [SortOrder] [int] NOT NULL,
                    [TagSetId] [nvarchar](50) NULL,
                    CONSTRAINT [PK_CustomField] PRIMARY KEY CLUSTERED 
                    (
                        [Id] ASC
                    ) WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON),
                    CONSTRAINT [UQ_CustomFieldNamePerSpace] UNIQUE NONCLUSTERED 
                    (
	                    [Name] ASC,
	                    [SpaceId] ASC
                    )WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON)
                )

                CREATE TABLE [dbo].[CustomFieldValue] (
                    [Id] [nvarchar](50) NOT NULL,
                    [CustomFieldId] [nvarchar](50) NOT NULL,
                    [Value] [nvarchar](200) NOT NULL,
                    [SortOrder] [int] NOT NULL,
                    [Color] [nvarchar](20) NULL,
                    [Description] [nvarchar](max) NULL,
                    [CanonicalName] [nvarchar](410) NOT NULL,
                    [TagCanonicalId] [nvarchar](110) NULL,
                    CONSTRAINT [PK_CustomFieldValue] PRIMARY KEY CLUSTERED 
                    (
                        [Id] ASC
                    ) WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON),
                    CONSTRAINT [FK_CustomFieldValue_CustomField] FOREIGN KEY ([CustomFieldId]) 
                        REFERENCES [dbo].[CustomField] ([Id])
                )

                CREATE TABLE [dbo].[TenantCustomFieldValue] (
                    [Id] [nvarchar](50) NOT NULL,
                    [CustomFieldId] [nvarchar](50) NOT NULL,
                    [CustomFieldValueId] [nvarchar](50) NULL,
                    [Value] [nvarchar](200) NULL,
                    [TenantId] [nvarchar](50) NOT NULL,
                    CONSTRAINT [PK_TenantCustomFieldValue] PRIMARY KEY CLUSTERED 
                    (
                        [Id] ASC
                    ) WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON),
                    CONSTRAINT [FK_TenantCustomFieldValue_CustomField] FOREIGN KEY ([CustomFieldId]) 
                        REFERENCES [dbo].[CustomField] ([Id]),
                    CONSTRAINT [FK_TenantCustomFieldValue_CustomFieldValue] FOREIGN KEY ([CustomFieldValueId]) 
                        REFERENCES [dbo].[CustomFieldValue] ([Id]),
                    CONSTRAINT [FK_TenantCustomFieldValue_Tenant] FOREIGN KEY ([TenantId]) 
                        REFERENCES [dbo].[Tenant] ([Id])
                )
            ");

        // Indexes go in a separate batch that runs after the tables exist. They repeat the old
        // FieldSet index layout under the new names, and each foreign-key column gets its own
        // index. The composite TenantId, CustomFieldId index supports finding one tenant's value
        // for one field.
        commandExecutor.ExecuteNonQuery(@"
                CREATE INDEX [IX_CustomField_SpaceId] ON [dbo].[CustomField]
                (
                    [SpaceId] ASC
                )

                CREATE INDEX [IX_CustomField_SpaceId_Scope_Type] ON [dbo].[CustomField]
                (
                    [SpaceId] ASC,
                    [Scopes] ASC,
                    [Type] ASC
                )

                CREATE INDEX [IX_CustomField_SpaceId_Scope] ON [dbo].[CustomField]
                (
                    [SpaceId] ASC,
                    [Scopes] ASC
                )

                CREATE INDEX [IX_CustomField_SpaceId_Type] ON [dbo].[CustomField]
                (
                    [SpaceId] ASC,
                    [Type] ASC
                )

                CREATE INDEX [IX_CustomFieldValue_CustomFieldId] ON [dbo].[CustomFieldValue]
                (
                    [CustomFieldId] ASC
                )

                CREATE INDEX [IX_TenantCustomFieldValue_CustomFieldId] ON [dbo].[TenantCustomFieldValue]
                (
                    [CustomFieldId] ASC
                )

                CREATE INDEX [IX_TenantCustomFieldValue_CustomFieldValueId] ON [dbo].[TenantCustomFieldValue]
                (
                    [CustomFieldValueId] ASC
                )

                CREATE INDEX [IX_TenantCustomFieldValue_TenantId] ON [dbo].[TenantCustomFieldValue]
                (
                    [TenantId] ASC
                )

                CREATE INDEX [IX_TenantCustomFieldValue_TenantId_CustomFieldId] ON [dbo].[TenantCustomFieldValue]
                (
                    [TenantId] ASC,
                    [CustomFieldId] ASC
                )
            ");
    }
}
