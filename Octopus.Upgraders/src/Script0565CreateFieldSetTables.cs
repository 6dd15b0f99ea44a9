/*
 * Creates the FieldSet, FieldSetValue and TenantFieldSetValue tables in SQL Server and then
 * indexes them, while leaving export sets unchanged. FieldSet rows are scoped by a nullable
 * SpaceId and carry a sort order and a required TagSetId. Each FieldSetValue row belongs to one
 * FieldSet through a foreign key. TenantFieldSetValue ties a tenant to a field set and,
 * optionally, to one of its value rows or to a free-text Value. The table batch must run before
 * the index batch, and the Tenant table must already exist for the last foreign key.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0565CreateFieldSetTables : UpgradeScript
{
    /// <summary>
    /// Does nothing, so exported data passes through this step as it was; only the database schema
    /// changes.
    /// </summary>
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    /// <summary>
    /// Issues two ExecuteNonQuery calls, tables first and then indexes; the second would fail if
    /// the first had not created the tables.
    /// </summary>
    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // Tables are created in dependency order within one batch. FieldSet comes first because
        // both later tables reference it, and FieldSetValue comes before TenantFieldSetValue,
        // which references it. In TenantFieldSetValue both FieldSetValueId and Value are nullable
        // and no check links them, so a row may carry either, both or neither.
        commandExecutor.ExecuteNonQuery(@"
                CREATE TABLE [dbo].[FieldSet] (
                    [Id] [nvarchar](50) NOT NULL,
                    [SpaceId] [nvarchar](50) NULL,
                    [Name] [nvarchar](200) NOT NULL,
                    [Description] [nvarchar](2000) NULL,
                    [Scopes] [nvarchar](200) NULL,
                    [Type] [nvarchar](50) NULL,
                    [SortOrder] [int] NOT NULL,
                    [TagSetId] [nvarchar](50) NOT NULL,
                    CONSTRAINT [PK_FieldSet] PRIMARY KEY CLUSTERED 
                    (
                        [Id] ASC
                    ) WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON)
                )

                CREATE TABLE [dbo].[FieldSetValue] (
                    [Id] [nvarchar](50) NOT NULL,
                    [FieldSetId] [nvarchar](50) NOT NULL,
                    [Value] [nvarchar](200) NOT NULL,
                    [SortOrder] [int] NOT NULL,
                    [Color] [nvarchar](20) NULL,
                    [Description] [nvarchar](2000) NULL,
                    [CanonicalName] [nvarchar](410) NOT NULL,
                    CONSTRAINT [PK_FieldSetValue] PRIMARY KEY CLUSTERED 
                    (
                        [Id] ASC
                    ) WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON),
                    CONSTRAINT [FK_FieldSetValue_FieldSet] FOREIGN KEY ([FieldSetId]) 
                        REFERENCES [dbo].[FieldSet] ([Id])
                )

                CREATE TABLE [dbo].[TenantFieldSetValue] (
                    [Id] [nvarchar](50) NOT NULL,
                    [FieldSetId] [nvarchar](50) NOT NULL,
                    [FieldSetValueId] [nvarchar](50) NULL,
                    [Value] [nvarchar](200) NULL,
                    [TenantId] [nvarchar](50) NOT NULL,
                    CONSTRAINT [PK_TenantFieldSetValue] PRIMARY KEY CLUSTERED 
                    (
                        [Id] ASC
                    ) WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON),
                    CONSTRAINT [FK_TenantFieldSetValue_FieldSet] FOREIGN KEY ([FieldSetId]) 
                        REFERENCES [dbo].[FieldSet] ([Id]),
                    CONSTRAINT [FK_TenantFieldSetValue_FieldSetValue] FOREIGN KEY ([FieldSetValueId]) 
                        REFERENCES [dbo].[FieldSetValue] ([Id]),
                    CONSTRAINT [FK_TenantFieldSetValue_Tenant] FOREIGN KEY ([TenantId]) 
                        REFERENCES [dbo].[Tenant] ([Id])
                )
            ");

        // Runs as a separate batch once the tables exist. Every foreign-key column gets its own
        // index, since SQL Server does not index foreign keys on its own. The FieldSet indexes all
        // lead with SpaceId, so lookups by space, optionally narrowed by Scopes and Type, can
        // seek.
        commandExecutor.ExecuteNonQuery(@"
                CREATE INDEX [IX_FieldSet_SpaceId] ON [dbo].[FieldSet]
                (
                    [SpaceId] ASC
                )

                CREATE INDEX [IX_FieldSet_SpaceId_Scope_Type] ON [dbo].[FieldSet]
                (
                    [SpaceId] ASC,
                    [Scopes] ASC,
                    [Type] ASC
                )

                CREATE INDEX [IX_FieldSet_SpaceId_Scope] ON [dbo].[FieldSet]
                (
                    [SpaceId] ASC,
                    [Scopes] ASC
                )

                CREATE INDEX [IX_FieldSet_SpaceId_Type] ON [dbo].[FieldSet]
                (
                    [SpaceId] ASC,
                    [Type] ASC
                )

                CREATE INDEX [IX_FieldSetValue_FieldSetId] ON [dbo].[FieldSetValue]
                (
                    [FieldSetId] ASC
                )

                CREATE INDEX [IX_TenantFieldSetValue_FieldSetId] ON [dbo].[TenantFieldSetValue]
                (
                    [FieldSetId] ASC
                )

                CREATE INDEX [IX_TenantFieldSetValue_FieldSetValueId] ON [dbo].[TenantFieldSetValue]
                (
                    [FieldSetValueId] ASC
                )

                CREATE INDEX [IX_TenantFieldSetValue_TenantId] ON [dbo].[TenantFieldSetValue]
                (
                    [TenantId] ASC
                )

                CREATE INDEX [IX_TenantFieldSetValue_TenantId_FieldSetId] ON [dbo].[TenantFieldSetValue]
                (
                    [TenantId] ASC,
                    [FieldSetId] ASC
                )
            ");
    }
}
