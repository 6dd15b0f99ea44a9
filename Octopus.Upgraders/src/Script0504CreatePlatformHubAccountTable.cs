/*
 * Creates the PlatformHub schema, owned by dbo, and the Account table inside it.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0504CreatePlatformHubAccountTable : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // CREATE SCHEMA must be the only statement in its batch, so it runs as its own command
        // before the table is created.
        commandExecutor.ExecuteNonQuery("""
CREATE SCHEMA PlatformHub AUTHORIZATION dbo
""");
        // Id, Slug and Name are each unique: Id through the clustered primary key, and Slug and
        // Name through nonclustered unique constraints. JSON holds the full document.
        commandExecutor.ExecuteNonQuery(
            @"
CREATE TABLE [PlatformHub].[Account](
    [Id] [nvarchar](210) NOT NULL,
    [AccountType] [nvarchar](50) NOT NULL,
    [Name] [nvarchar](200) NOT NULL,
    [JSON] [nvarchar](max) NOT NULL,
    [DataVersion] [timestamp] NOT NULL,
    [Slug] [nvarchar](210) NOT NULL,
    CONSTRAINT [PK_PlatformHubAccount_Id] PRIMARY KEY CLUSTERED ([Id] ASC),
    CONSTRAINT [UQ_PlatformHubAccountSlugUnique] UNIQUE NONCLUSTERED ([Slug] ASC),
    CONSTRAINT [UQ_PlatformHubAccountNameUnique] UNIQUE NONCLUSTERED ([Name] ASC)
)
	            ");
    }
}
