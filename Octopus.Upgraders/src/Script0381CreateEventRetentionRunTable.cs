/*
 * Creates the EventRetentionRun table, which stores each run as JSON under a clustered Id key. It
 * also adds an index for finding runs by recency and state.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0381CreateEventRetentionRunTable : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // Inserts that omit BusinessProcessState start as 'InProgress', and any state value must
        // fit in NVARCHAR(10). The timestamp type is the older name for rowversion. Because the
        // index leads with LastModified descending, scans return the newest runs first.
        commandExecutor.ExecuteNonQuery(@"
CREATE TABLE [dbo].[EventRetentionRun] (
    [Id] [nvarchar](50) NOT NULL,
    [JSON] [nvarchar](max) NOT NULL,
    [LastModified] [datetimeoffset](7) NOT NULL,
    [BusinessProcessState] NVARCHAR(10) NOT NULL CONSTRAINT DF_EventRetentionRun_BusinessProcessState DEFAULT 'InProgress',
    [DataVersion] [timestamp] NOT NULL,
    CONSTRAINT [PK_EventRetentionRun_Id] PRIMARY KEY CLUSTERED 
    (
        [Id] ASC
    ) WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON)
)

CREATE NONCLUSTERED INDEX [IX_EventRetentionRun_BusinessProcess] ON [dbo].[EventRetentionRun]
(
	[LastModified] DESC,
	[BusinessProcessState] ASC
)WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, SORT_IN_TEMPDB = OFF, DROP_EXISTING = OFF, ONLINE = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON)
");
    }
}
