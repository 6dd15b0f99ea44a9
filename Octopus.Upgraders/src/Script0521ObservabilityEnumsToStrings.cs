/*
 * Converts integer-coded status columns in Observability tables into string names. For each
 * column, an ALTER to nvarchar(20) first turns every stored number into its decimal text. UPDATEs
 * then rewrite each digit string to the name listed in the comment above them. A column's ALTER
 * must run before its UPDATEs, since an int column cannot hold a name. UpgradeExportSet does
 * nothing.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0521ObservabilityEnumsToStrings : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
            // Do nothing as there's no exportable data
        }

        /// <summary>
        /// Each ALTER restates NOT NULL because ALTER COLUMN otherwise resets nullability to the
        /// session default. nvarchar(20) fits the longest name, NotApplicable, at 13 characters.
        /// </summary>
        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            // Observability.ApplicationInstances.DeploymentStatus
            // 0 = Live
            // 1 = Waiting
            // 2 = Unavailable
            commandExecutor.ExecuteNonQuery(
                "ALTER TABLE [Observability].[ApplicationInstances] ALTER COLUMN [DeploymentStatus] nvarchar(20) NOT NULL;");
            // The ALTER has already turned each stored integer into text, so a row holding 0 now
            // reads '0' and becomes 'Live' here. Rows with a number outside 0 to 2 keep their
            // digit text.
            commandExecutor.ExecuteNonQuery(
                "UPDATE [Observability].[ApplicationInstances] SET DeploymentStatus = 'Live' WHERE [DeploymentStatus] = '0';");
            // These UPDATEs can run in any order, because no target name equals a digit string
            // that another statement matches.
            commandExecutor.ExecuteNonQuery(
                "UPDATE [Observability].[ApplicationInstances] SET DeploymentStatus = 'Waiting' WHERE [DeploymentStatus] = '1';");
            commandExecutor.ExecuteNonQuery(
                "UPDATE [Observability].[ApplicationInstances] SET DeploymentStatus = 'Unavailable' WHERE [DeploymentStatus] = '2';");

            // Observability.AppliedKubernetesMonitoredResources.SyncStatus_Code
            // 0 = Unknown
            // 1 = InSync
            // 2 = OutOfSync
            // 3 = NotApplicable
            commandExecutor.ExecuteNonQuery(
                "ALTER TABLE [Observability].[AppliedKubernetesMonitoredResources] ALTER COLUMN [SyncStatus_Code] nvarchar(20) NOT NULL;");
            // After its ALTER, SyncStatus_Code holds digit text. For example, 2 became '2' and is
            // set to 'OutOfSync' here.
            commandExecutor.ExecuteNonQuery(
                "UPDATE [Observability].[AppliedKubernetesMonitoredResources] SET SyncStatus_Code = 'Unknown' WHERE [SyncStatus_Code] = '0' ");
            commandExecutor.ExecuteNonQuery(
                "UPDATE [Observability].[AppliedKubernetesMonitoredResources] SET SyncStatus_Code = 'InSync' WHERE [SyncStatus_Code] = '1' ");
            commandExecutor.ExecuteNonQuery(
                "UPDATE [Observability].[AppliedKubernetesMonitoredResources] SET SyncStatus_Code = 'OutOfSync' WHERE [SyncStatus_Code] = '2' ");
            commandExecutor.ExecuteNonQuery(
                "UPDATE [Observability].[AppliedKubernetesMonitoredResources] SET SyncStatus_Code = 'NotApplicable' WHERE [SyncStatus_Code] = '3' ");

            // Observability.AppliedKubernetesMonitoredResources.HealthStatus_Code
            // 0 = Unknown
            // 1 = Degraded
            // 2 = Missing
            // 3 = Suspended
            // 4 = Progressing
            // 5 = Healthy
            // 6 = NotApplicable
            commandExecutor.ExecuteNonQuery(
                "ALTER TABLE [Observability].[AppliedKubernetesMonitoredResources] ALTER COLUMN [HealthStatus_Code] nvarchar(20) NOT NULL;");
            // HealthStatus_Code is mapped from 0 to 6 in order. A row that still reads, say, '7'
            // afterwards held a value outside this set.
            commandExecutor.ExecuteNonQuery(
                "UPDATE [Observability].[AppliedKubernetesMonitoredResources] SET HealthStatus_Code = 'Unknown' WHERE [HealthStatus_Code] = '0' ");
            commandExecutor.ExecuteNonQuery(
                "UPDATE [Observability].[AppliedKubernetesMonitoredResources] SET HealthStatus_Code = 'Degraded' WHERE [HealthStatus_Code] = '1' ");
            commandExecutor.ExecuteNonQuery(
                "UPDATE [Observability].[AppliedKubernetesMonitoredResources] SET HealthStatus_Code = 'Missing' WHERE [HealthStatus_Code] = '2' ");
            commandExecutor.ExecuteNonQuery(
                "UPDATE [Observability].[AppliedKubernetesMonitoredResources] SET HealthStatus_Code = 'Suspended' WHERE [HealthStatus_Code] = '3' ");
            commandExecutor.ExecuteNonQuery(
                "UPDATE [Observability].[AppliedKubernetesMonitoredResources] SET HealthStatus_Code = 'Progressing' WHERE [HealthStatus_Code] = '4' ");
            commandExecutor.ExecuteNonQuery(
                "UPDATE [Observability].[AppliedKubernetesMonitoredResources] SET HealthStatus_Code = 'Healthy' WHERE [HealthStatus_Code] = '5' ");
            commandExecutor.ExecuteNonQuery(
                "UPDATE [Observability].[AppliedKubernetesMonitoredResources] SET HealthStatus_Code = 'NotApplicable' WHERE [HealthStatus_Code] = '6' ");

            // Observability.ChildKubernetesMonitoredResources.HealthStatus_Code
            // 0 = Unknown
            // 1 = Degraded
            // 2 = Missing
            // 3 = Suspended
            // 4 = Progressing
            // 5 = Healthy
            // 6 = NotApplicable
            commandExecutor.ExecuteNonQuery(
                "ALTER TABLE [Observability].[ChildKubernetesMonitoredResources] ALTER COLUMN [HealthStatus_Code] nvarchar(20) NOT NULL;");
            // The same seven-value health mapping is applied to the child resources table.
            commandExecutor.ExecuteNonQuery(
                "UPDATE [Observability].[ChildKubernetesMonitoredResources] SET HealthStatus_Code = 'Unknown' WHERE [HealthStatus_Code] = '0' ");
            commandExecutor.ExecuteNonQuery(
                "UPDATE [Observability].[ChildKubernetesMonitoredResources] SET HealthStatus_Code = 'Degraded' WHERE [HealthStatus_Code] = '1' ");
            commandExecutor.ExecuteNonQuery(
                "UPDATE [Observability].[ChildKubernetesMonitoredResources] SET HealthStatus_Code = 'Missing' WHERE [HealthStatus_Code] = '2' ");
            commandExecutor.ExecuteNonQuery(
                "UPDATE [Observability].[ChildKubernetesMonitoredResources] SET HealthStatus_Code = 'Suspended' WHERE [HealthStatus_Code] = '3' ");
            commandExecutor.ExecuteNonQuery(
                "UPDATE [Observability].[ChildKubernetesMonitoredResources] SET HealthStatus_Code = 'Progressing' WHERE [HealthStatus_Code] = '4' ");
            commandExecutor.ExecuteNonQuery(
                "UPDATE [Observability].[ChildKubernetesMonitoredResources] SET HealthStatus_Code = 'Healthy' WHERE [HealthStatus_Code] = '5' ");
            commandExecutor.ExecuteNonQuery(
                "UPDATE [Observability].[ChildKubernetesMonitoredResources] SET HealthStatus_Code = 'NotApplicable' WHERE [HealthStatus_Code] = '6' ");

            // Observability.AppliedKubernetesMonitoredResources.AppliedKubernetesMonitoredResourceType
            // 0 = Unknown
            // 1 = Missing
            // 2 = Present
            commandExecutor.ExecuteNonQuery(
                "ALTER TABLE [Observability].[AppliedKubernetesMonitoredResources] ALTER COLUMN [AppliedKubernetesMonitoredResourceType] nvarchar(20) NOT NULL;");
            // This column uses its own mapping, where 1 means Missing and 2 means Present. It
            // cannot share the health mapping, in which 2 means Missing.
            commandExecutor.ExecuteNonQuery(
                "UPDATE [Observability].[AppliedKubernetesMonitoredResources] SET AppliedKubernetesMonitoredResourceType = 'Unknown' WHERE [AppliedKubernetesMonitoredResourceType] = '0' ");
            commandExecutor.ExecuteNonQuery(
                "UPDATE [Observability].[AppliedKubernetesMonitoredResources] SET AppliedKubernetesMonitoredResourceType = 'Missing' WHERE [AppliedKubernetesMonitoredResourceType] = '1' ");
            commandExecutor.ExecuteNonQuery(
                "UPDATE [Observability].[AppliedKubernetesMonitoredResources] SET AppliedKubernetesMonitoredResourceType = 'Present' WHERE [AppliedKubernetesMonitoredResourceType] = '2' ");
        }
    }
}
