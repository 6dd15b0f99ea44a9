/*
 * Creates the Dashboard schema and then a read-model table that holds one deployment summary per
 * environment and project pair. The export-set upgrade does nothing.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0351CreateProjectDynamicEnvironmentOverviewReadModelTable : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // The schema is created in its own call because SQL Server requires CREATE SCHEMA to be
        // alone in its batch. It must run before the table, which is created inside it.
        commandExecutor.ExecuteNonQuery("CREATE SCHEMA Dashboard AUTHORIZATION dbo");
        // UC_EnvironmentProject allows only one row per EnvironmentId and ProjectId pair. The
        // primary key on Id is nonclustered. DataVersion is a rowversion, so SQL Server changes it
        // on every write.
        commandExecutor.ExecuteNonQuery(@"
CREATE TABLE [Dashboard].[ProjectDynamicEnvironmentOverviewReadModel] (
    Id                      nvarchar(50)      not null,
    EnvironmentId           nvarchar(50)      not null,
    ProjectId               nvarchar(50)      not null,
    Created                 datetimeoffset(7) not null,
    DeploymentId            nvarchar(50)      not null,
    SpaceId                 nvarchar(50)      not null,
    ChannelId               nvarchar(50)      not null,
    TenantId                nvarchar(50)      null,
    ReleaseId               nvarchar(150)     not null,
    TaskId                  nvarchar(50)      not null,
    TaskState               nvarchar(50)      not null,
    HasPendingInterruptions bit               not null,
    HasWarningsOrErrors     bit               not null,
    ErrorMessage            nvarchar(max)     null,
    QueueTime               datetimeoffset(7) not null,
    StartTime               datetimeoffset(7) null,
    CompletedTime           datetimeoffset(7) null,
    Version                 nvarchar(100)     not null,
    DataVersion             rowversion        not null,
    constraint PK_ReadModel_Id primary key nonclustered ( Id asc ),
    constraint UC_EnvironmentProject UNIQUE (EnvironmentId,ProjectId)
)");
    }
}
