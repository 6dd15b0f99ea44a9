/*
 * Adds a DynamicEnvironments schema and, inside it, the ProjectProvisioningReadModel table, which
 * records one runbook run per project and environment together with its task state and timings.
 * Only the SQL side changes; the export set is left as it is.
 */
using DbUp.Engine;
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0356CreateProjectProvisioningReadModelTable : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
            // Do nothing
        }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            // SQL Server requires CREATE SCHEMA to be the only statement in its batch, so it runs
            // as a command of its own, and it must come before the table that goes into the new
            // schema.
            commandExecutor.ExecuteNonQuery("CREATE SCHEMA DynamicEnvironments AUTHORIZATION dbo");

            // The unique constraint on (ProjectId, EnvironmentId) allows one row per project and
            // environment pair whatever its TenantId, and the primary key on Id is nonclustered.
            commandExecutor.ExecuteNonQuery(
                @"
CREATE TABLE [DynamicEnvironments].[ProjectProvisioningReadModel] (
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
    constraint PK_ProjectProvisioningReadModel_Id primary key nonclustered ( Id asc ),
    constraint UC_ProjectProvisioningReadModel_EnvironmentProject UNIQUE (ProjectId, EnvironmentId)
)");
        }
    }
}
