/*
 * Creates the RecoveryAgentConversation table, keyed by Id, plus a unique index on ServerTaskId.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0614CreateRecoveryAgentConversationTable : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(
        IDbCommandExecutor commandExecutor,
        IUpgradeLog log)
    {
        // The unique index on ServerTaskId allows at most one conversation row per server task, so
        // a second insert for the same task fails. Token counts may be NULL, while duration,
        // completion time, prompt and JSON are required. DataVersion is a rowversion that SQL
        // Server maintains.
        commandExecutor.ExecuteNonQuery(@"CREATE TABLE [dbo].[RecoveryAgentConversation] (
    [Id] [nvarchar](50) NOT NULL,
    [ServerTaskId] [nvarchar](50) NOT NULL,
    [SpaceId] [nvarchar](50) NOT NULL,
    [UserId] [nvarchar](50) NOT NULL,
    [ProjectId] [nvarchar](50) NULL,
    [UserPrompt] [nvarchar](max) NOT NULL,
    [InputTokenCount] [int] NULL,
    [OutputTokenCount] [int] NULL,
    [TotalTokenCount] [int] NULL,
    [DurationMilliseconds] [bigint] NOT NULL,
    [CompletedTime] [datetimeoffset](7) NOT NULL,
    [TraceId] [nvarchar](50) NULL,
    [SpanId] [nvarchar](50) NULL,
    [JSON] [nvarchar](max) NOT NULL,
    [LastModified] [datetimeoffset](7) NOT NULL,
    [DataVersion] [timestamp] NOT NULL,
    CONSTRAINT [PK_RecoveryAgentConversation_Id] PRIMARY KEY CLUSTERED ([Id]),
)

CREATE UNIQUE NONCLUSTERED INDEX [IX_RecoveryAgentConversation_ServerTaskId] ON [dbo].[RecoveryAgentConversation] (
    [ServerTaskId] ASC
)");
    }
}
