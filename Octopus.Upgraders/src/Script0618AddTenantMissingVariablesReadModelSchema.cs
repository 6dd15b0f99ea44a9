/*
 * Creates three tables for a tenant missing-variables read model: a completeness table with one
 * row per tenant and project pair, a read-model table with one row per tenant, project, library
 * variable set and variable template, and a child table listing the environment IDs for each
 * read-model row. The environment table's foreign key points at the read model's identity Id, so
 * read-model rows must be inserted before their environment rows. Export sets need no change.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0618AddTenantMissingVariablesReadModelSchema : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
        // No export set migration is required.
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // The tables are created in this order because TenantMissingVariablesEnvironment
        // references TenantMissingVariablesReadModel. LibraryVariableSetId is nullable, and a SQL
        // Server unique constraint treats NULL as a single value, so a tenant, project and
        // template can have only one row with no library variable set. The DataVersion ROWVERSION
        // columns are changed by SQL Server on every row write.
        commandExecutor.ExecuteNonQuery(@"
            CREATE TABLE [dbo].[TenantMissingVariablesCompleteness] (
                [Id] INT IDENTITY(1,1) NOT NULL,
                [TenantId] NVARCHAR(50) NOT NULL,
                [ProjectId] NVARCHAR(50) NOT NULL,
                [SpaceId] NVARCHAR(50) NOT NULL,
                [LastModified] DATETIMEOFFSET(7) NOT NULL,
                [DataVersion] ROWVERSION NOT NULL,
                CONSTRAINT [PK_TenantMissingVariablesCompleteness] PRIMARY KEY CLUSTERED ([Id] ASC),
                CONSTRAINT [UQ_TenantMissingVariablesCompletenessUnique] UNIQUE NONCLUSTERED
                (
                    [TenantId] ASC,
                    [ProjectId] ASC
                )
            )

            CREATE TABLE [dbo].[TenantMissingVariablesReadModel] (
                [Id] INT IDENTITY(1,1) NOT NULL,
                [TenantId] NVARCHAR(50) NOT NULL,
                [ProjectId] NVARCHAR(50) NOT NULL,
                [VariableTemplateId] NVARCHAR(50) NOT NULL,
                [LibraryVariableSetId] NVARCHAR(50) NULL,
                [OwnerType] VARCHAR(20) NOT NULL,
                [SpaceId] NVARCHAR(50) NOT NULL,
                [LastModified] DATETIMEOFFSET(7) NOT NULL,
                [DataVersion] ROWVERSION NOT NULL,
                CONSTRAINT [PK_TenantMissingVariablesReadModel] PRIMARY KEY CLUSTERED ([Id] ASC),
                CONSTRAINT [UQ_TenantMissingVariablesReadModelUnique] UNIQUE NONCLUSTERED
                (
                    [TenantId] ASC,
                    [ProjectId] ASC,
                    [LibraryVariableSetId] ASC,
                    [VariableTemplateId] ASC
                )
            )

            CREATE TABLE [dbo].[TenantMissingVariablesEnvironment] (
                [TenantMissingVariablesReadModelId] INT NOT NULL,
                [EnvironmentId] NVARCHAR(50) NOT NULL,
                CONSTRAINT [PK_TenantMissingVariablesEnvironment] PRIMARY KEY CLUSTERED
                (
                    [TenantMissingVariablesReadModelId] ASC,
                    [EnvironmentId] ASC
                ),
                CONSTRAINT [FK_TenantMissingVariablesEnvironment_TenantMissingVariablesReadModel] FOREIGN KEY ([TenantMissingVariablesReadModelId])
                REFERENCES [dbo].[TenantMissingVariablesReadModel] ([Id])
            )
            ");
    }
}
