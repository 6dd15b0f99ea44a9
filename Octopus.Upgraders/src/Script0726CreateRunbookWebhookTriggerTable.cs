/*
 * Creates the RunbookWebhookTrigger table, keyed on Id and tied by foreign keys to Project and
 * Runbook; export sets need no change.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts
{
    /// <summary>
    /// Adds RunbookWebhookTrigger table.
    /// </summary>
    public class Script0726CreateRunbookWebhookTriggerTable : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
        }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            // EnvironmentIds and TenantIds are NOT NULL, so inserts must supply a value even when
            // no ids apply, while Secret may be NULL. DataVersion is a timestamp column, which SQL
            // Server sets on each insert and update. The foreign keys reject any row whose
            // ProjectId or RunbookId has no matching parent row.
            commandExecutor.ExecuteNonQuery(@"
CREATE TABLE [dbo].[RunbookWebhookTrigger] (
    [Id]                   [nvarchar](50)        NOT NULL,
    [SpaceId]              [nvarchar](50)        NOT NULL,
    [Name]                 [nvarchar](200)       NOT NULL,
    [Secret]               [nvarchar](200)       NULL,
    [ProjectId]            [nvarchar](50)        NOT NULL,
    [RunbookId]            [nvarchar](50)        NOT NULL,
    [EnvironmentIds]       [nvarchar](max)       NOT NULL,
    [TenantIds]            [nvarchar](max)       NOT NULL,
    [LastModified]         [datetimeoffset](7)   NOT NULL,
    [DataVersion]          [timestamp]           NOT NULL,
    CONSTRAINT [PK_RunbookWebhookTrigger] PRIMARY KEY ([Id]),
    CONSTRAINT [FK_RunbookWebhookTrigger_Project] FOREIGN KEY ([ProjectId]) REFERENCES [dbo].[Project] ([Id]),
    CONSTRAINT [FK_RunbookWebhookTrigger_Runbook] FOREIGN KEY ([RunbookId]) REFERENCES [dbo].[Runbook] ([Id])
)
        ");
        }
    }
}
