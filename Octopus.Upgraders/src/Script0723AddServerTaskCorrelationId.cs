/*
 * Adds a nullable CorrelationId column to ServerTask and a filtered unique index over it; export
 * sets need no change.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts
{
    /// <summary>
    /// Adds CorrelationId column to ServerTask and creates a unique index on it.
    /// </summary>
    public class Script0723AddServerTaskCorrelationId : UpgradeScript
    {
        const string AddColumn =
            @"ALTER TABLE [dbo].[ServerTask] ADD [CorrelationId] NVARCHAR(100) NULL";

        /// <summary>
        /// The WHERE filter leaves NULL rows out of the index, so any number of tasks may lack a
        /// CorrelationId, while each non-null value must be unique.
        /// </summary>
        const string CreateUniqueConstraint =
            $@"CREATE UNIQUE INDEX [UQ_ServerTask_CorrelationId]
ON [dbo].[ServerTask] ([CorrelationId])
WHERE ([CorrelationId] IS NOT NULL)";

        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
            // Nothing required..
        }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            commandExecutor.ExecuteNonQuery(AddColumn);
            // The column has to exist before the index can reference it, so these two statements
            // must run in this order.
            commandExecutor.ExecuteNonQuery(CreateUniqueConstraint);
        }
    }
}
