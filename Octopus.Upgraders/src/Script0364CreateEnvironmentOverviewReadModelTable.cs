/*
 * Creates DynamicEnvironments.EnvironmentOverviewReadModel, with one row per environment holding
 * its name, state, space, latest activity time and active project count; the export set is not
 * touched.
 */
using DbUp.Engine;
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0364CreateEnvironmentOverviewReadModelTable : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
            // Do nothing
        }

        /// <summary>
        /// The DynamicEnvironments schema must already exist, because this script does not create
        /// it, and DataVersion is a timestamp column that SQL Server changes on each update to the
        /// row.
        /// </summary>
        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
            => commandExecutor.ExecuteNonQuery(
                @"
CREATE TABLE [DynamicEnvironments].[EnvironmentOverviewReadModel] (
    [Id] [nvarchar](50) NOT NULL CONSTRAINT [PK_EnvironmentOverviewReadModel_Id] PRIMARY KEY CLUSTERED,
    [Name] [nvarchar](200) NOT NULL,
    [State] [nvarchar](50) NOT NULL,
    [SpaceId] [nvarchar](50) NOT NULL,    
    [LatestActivityTime] [datetimeoffset](7) NULL,
    [ActiveProjectCount] [int] NOT NULL,
    [DataVersion] [timestamp] NOT NULL
)
            ");
    }
}
