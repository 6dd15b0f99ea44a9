/*
 * Adds environment-level custom-field values in two SQL batches: the first creates
 * EnvironmentCustomFieldValue and the second indexes it. The table mirrors TenantCustomFieldValue,
 * with EnvironmentId in place of TenantId. CustomField, CustomFieldValue and DeploymentEnvironment
 * must already exist because its foreign keys reference them. The export-set step does nothing.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;
using Octopus.Upgraders.UpgradeScripts;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0569CreateEnvironmentCustomFieldValueTable : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // CustomFieldValueId and Value are both nullable, so a row can point at one of a field's
        // predefined values, carry free text, or hold neither. Only the field and the environment
        // are required, and each must match an existing row.
        commandExecutor.ExecuteNonQuery(@"
                CREATE TABLE [dbo].[EnvironmentCustomFieldValue] (
                    [Id] [nvarchar](50) NOT NULL,
                    [CustomFieldId] [nvarchar](50) NOT NULL,
                    [CustomFieldValueId] [nvarchar](50) NULL,
                    [Value] [nvarchar](200) NULL,
                    [EnvironmentId] [nvarchar](50) NOT NULL,
                    CONSTRAINT [PK_EnvironmentCustomFieldValue] PRIMARY KEY CLUSTERED 
                    (
                        [Id] ASC
                    ) WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON),
                    CONSTRAINT [FK_EnvironmentCustomFieldValue_CustomField] FOREIGN KEY ([CustomFieldId]) 
                        REFERENCES [dbo].[CustomField] ([Id]),
                    CONSTRAINT [FK_EnvironmentCustomFieldValue_CustomFieldValue] FOREIGN KEY ([CustomFieldValueId]) 
                        REFERENCES [dbo].[CustomFieldValue] ([Id]),
                    CONSTRAINT [FK_EnvironmentCustomFieldValue_DeploymentEnvironment] FOREIGN KEY ([EnvironmentId]) 
                        REFERENCES [dbo].[DeploymentEnvironment] ([Id])
                )
            ");

        // This runs after the table batch because the indexes need the table. Every foreign-key
        // column gets its own index, and the EnvironmentId, CustomFieldId pair is indexed together
        // for finding one environment's value of one field.
        commandExecutor.ExecuteNonQuery(@"
                CREATE INDEX [IX_EnvironmentCustomFieldValue_CustomFieldId] ON [dbo].[EnvironmentCustomFieldValue]
                (
                    [CustomFieldId] ASC
                )

                CREATE INDEX [IX_EnvironmentCustomFieldValue_CustomFieldValueId] ON [dbo].[EnvironmentCustomFieldValue]
                (
                    [CustomFieldValueId] ASC
                )

                CREATE INDEX [IX_EnvironmentCustomFieldValue_EnvironmentId] ON [dbo].[EnvironmentCustomFieldValue]
                (
                    [EnvironmentId] ASC
                )

                CREATE INDEX [IX_EnvironmentCustomFieldValue_EnvironmentId_CustomFieldId] ON [dbo].[EnvironmentCustomFieldValue]
                (
                    [EnvironmentId] ASC,
                    [CustomFieldId] ASC
                )
            ");
    }
}
