/*
 * Creates DynamicEnvironments.ProjectDeprovisioningReadModel with the same columns and constraints
 * as the provisioning read model: one runbook run's task state, error message, and queue, start
 * and completion times for each project and environment. Only SQL changes; the export set is left
 * alone.
 */
using DbUp.Engine;
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0357CreateProjectDeprovisioningReadModelTable : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
            // Do nothing
        }

        /// <summary>
        /// The DynamicEnvironments schema must already exist, because this script does not create
        /// it; the 0356 project-provisioning script does. The unique (ProjectId, EnvironmentId)
        /// constraint rejects a second row for the same pair, and DataVersion is a rowversion that
        /// changes on every update to the row.
        /// </summary>
        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log) 
            => commandExecutor.ExecuteNonQuery(
                @"
CREATE TABLE [DynamicEnvironments].[ProjectDeprovisioningReadModel] (
    Id                      nvarchar(50)      not null,
    SpaceId                 nvarchar(50)      not null,
    EnvironmentId           nvarchar(50)      not null,
    ProjectId               nvarchar(50)      not null,
    TenantId                nvarchar(50)      null,
    RunbookRunId            nvarchar(150)     not null,
    RunbookId               nvarchar(150)     not null,
    RunbookSnapshotId       nvarchar(150)     not null,
    RunbookSnapshotName     nvarchar(200)     not null,
    Created                 datetimeoffset(7) not null,
    TaskId                  nvarchar(50)      not null,
    TaskState               nvarchar(50)      not null,
    HasPendingInterruptions bit               not null,
    HasWarningsOrErrors     bit               not null,
    ErrorMessage            nvarchar(max)     null,
    QueueTime               datetimeoffset(7) not null,
    StartTime               datetimeoffset(7) null,
    CompletedTime           datetimeoffset(7) null,
    DataVersion             rowversion        not null,
    constraint PK_ProjectDeprovisioningReadModel_Id primary key nonclustered ( Id asc ),
    constraint UC_ProjectDeprovisioningReadModel_EnvironmentProject UNIQUE (ProjectId, EnvironmentId)
)");
    }
}
