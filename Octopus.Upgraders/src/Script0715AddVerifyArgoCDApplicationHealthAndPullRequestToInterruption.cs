/*
 * Creates two SQL tables that tie extra data to an interruption: one row per Argo CD application
 * source with its commit SHA, and one row per pull request with its URL, title and number; the
 * export set is left as it is.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0715AddVerifyArgoCDApplicationHealthAndPullRequestToInterruption : UpgradeScript
{
    /// <summary>
    /// Left empty because only the database schema changes in this step, so exported data needs no
    /// conversion.
    /// </summary>
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    /// <summary>
    /// Both tables link rows to an interruption through InterruptionId, are clustered on Id, and
    /// carry a ROWVERSION DataVersion that SQL Server changes on every row write.
    /// </summary>
    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // CommitSha is sized at 40 characters, the length of a hex SHA-1 commit hash.
        commandExecutor.ExecuteNonQuery(@"CREATE TABLE [dbo].[InterruptionArgoCDApplicationSourceCommitSha](
[SpaceId] nvarchar(50) NOT NULL,
[Id] nvarchar(50) NOT NULL,
[GatewayId] nvarchar(50) NOT NULL,
[InterruptionId] nvarchar(50) NOT NULL,
[ApplicationId] nvarchar(50) NOT NULL,
[ApplicationSourceIndex] int NOT NULL,
[CommitSha] nvarchar(40) NOT NULL,
[LastModified] DATETIMEOFFSET(7) NOT NULL,
[DataVersion] ROWVERSION NOT NULL,
CONSTRAINT [PK_InterruptionArgoCDApplicationSourceCommitSha_Id] PRIMARY KEY CLUSTERED ([Id] ASC))");

        // Title is not limited in length, as pull request titles are often long.
        commandExecutor.ExecuteNonQuery(@"CREATE TABLE [dbo].[InterruptionPullRequest](
[SpaceId] nvarchar(50) NOT NULL,
[Id] nvarchar(50) NOT NULL,
[Url] nvarchar(250) NOT NULL,
[InterruptionId] nvarchar(50) NOT NULL,
[Title] nvarchar(max) NOT NULL,
[Number] bigint NOT NULL,
[LastModified] DATETIMEOFFSET(7) NOT NULL,
[DataVersion] ROWVERSION NOT NULL,
CONSTRAINT [PK_InterruptionPullRequest_Id] PRIMARY KEY CLUSTERED ([Id] ASC))");
    }
}
