/*
 * Creates an Insights schema with two reporting tables, Deployment and Release. Each table gets a
 * nonclustered primary key on Id and a clustered index chosen for the way the data is queried.
 * Each statement runs as its own command.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;
using Octopus.Versioning;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0337AddInsightsTables : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context) { }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // CREATE SCHEMA must be the only statement in its batch in SQL Server, so it runs alone
        // and before the tables that are created inside it.
        commandExecutor.ExecuteNonQuery(@"CREATE SCHEMA Insights AUTHORIZATION dbo");

        // ReleaseId is nvarchar(150), the same length as Insights.Release.Id. TenantId is the only
        // nullable column, so deployments without a tenant are stored with NULL.
        commandExecutor.ExecuteNonQuery(@"create table Insights.Deployment
                (
                  Id              nvarchar(50)      not null,
                  SpaceId         nvarchar(50)      not null,
                  ProjectId       nvarchar(50)      not null,
                  EnvironmentId   nvarchar(50)      not null,
                  ReleaseId       nvarchar(150)     not null,
                  TaskState       nvarchar(50)      not null,
                  CompletedTime   datetimeoffset(7) not null,
                  HadGuidedFailure bit              not null,
                  ChannelId       nvarchar(50)      not null,
                  TenantId        nvarchar(50)      null,
                  constraint PK_Deployment_Id primary key nonclustered ( Id asc )
                )");

        // CompletedTime leads the clustered key, so rows are stored in completion-time order and
        // time-range scans read neighbouring pages. Space, project and environment then narrow the
        // scan within that range.
        commandExecutor.ExecuteNonQuery(@"create clustered index IX_InsightsDeployment_Index on Insights.Deployment (CompletedTime, SpaceId, ProjectId, EnvironmentId)");

        commandExecutor.ExecuteNonQuery(@"create table Insights.Release
                (
                  Id              nvarchar(150)     not null,
                  SpaceId         nvarchar(50)      not null,
                  ProjectId       nvarchar(50)      not null,
                  ChannelId       nvarchar(50)      not null,
                  Assembled       datetimeoffset(7) not null,
                  Version         nvarchar(100)     not null,
                  constraint PK_Release_Id primary key nonclustered ( Id asc )
                )");

        // Releases are clustered by space and project rather than by Id, because the primary key
        // on Id is nonclustered.
        commandExecutor.ExecuteNonQuery(@"create clustered index IX_InsightsRelease_Index on Insights.Release (SpaceId, ProjectId)");
    }
}
