/*
 * Replaces serialized "$type" properties in stored JSON with plain discriminator properties, using
 * text REPLACE in SQL. Form controls in Interruption get a Type property, and project trigger
 * filters and actions get FilterType and ActionType. The three helper methods each build one
 * UPDATE statement, and all the statements are sent together as a single batch. The export set is
 * not changed.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0283RemoveDollarTypeFromJson : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context) 
        {
            // Not require for export set (RD-1261:  Remove newly introduced "$type" properties from seeded data)
        }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            // The batch runs five Interruption updates and then eleven ProjectTrigger updates, in
            // the order written.
            commandExecutor.ExecuteNonQuery($@"
{QueryToFixInterruption("Checkbox")}
{QueryToFixInterruption("TextArea")}
{QueryToFixInterruption("Paragraph")}
{QueryToFixInterruption("SubmitButtonGroup")}
{QueryToFixInterruption("VariableValue")}

{QueryToFixProjectTriggerFilter("MachineFilter", "MachineFilter")}
{QueryToFixProjectTriggerFilter("ScheduledTriggerFilters.DailyScheduledTriggerFilter", "DailySchedule")}
{QueryToFixProjectTriggerFilter("ScheduledTriggerFilters.DaysPerWeekScheduledTriggerFilter", "DaysPerWeekSchedule")}
{QueryToFixProjectTriggerFilter("ScheduledTriggerFilters.DaysPerMonthScheduledTriggerFilter", "DaysPerMonthSchedule")}
{QueryToFixProjectTriggerFilter("ScheduledTriggerFilters.CronScheduledTriggerFilter", "CronExpressionSchedule")}
{QueryToFixProjectTriggerFilter("ScheduledTriggerFilters.OnceDailyScheduledTriggerFilter", "OnceDailySchedule")}
{QueryToFixProjectTriggerFilter("ScheduledTriggerFilters.ContinuousDailyScheduledTriggerFilter", "ContinuousDailySchedule")}

{QueryToFixProjectTriggerAction("AutoDeploy")}
{QueryToFixProjectTriggerAction("DeployLatestRelease")}
{QueryToFixProjectTriggerAction("DeployNewRelease")}
{QueryToFixProjectTriggerAction("RunRunbook")}
");
        }

        /// <summary>
        /// The doubled quotes are verbatim-string escapes that become plain double quotes in the
        /// SQL. The match includes the trailing comma, so only a "$type" followed by another
        /// property is rewritten, and the LIKE clause limits the update to rows that contain that
        /// same text.
        /// </summary>
        string QueryToFixInterruption(string controlTypeEnumValue)
        {
            return $@"
UPDATE [dbo].[Interruption] 
	SET JSON = REPLACE(JSON, '""$type"":""Octopus.Core.Resources.Forms.{controlTypeEnumValue}, Octopus.Core"",','""Type"":""{controlTypeEnumValue}"",')
		WHERE JSON LIKE '%""$type"":""Octopus.Core.Resources.Forms.{controlTypeEnumValue}, Octopus.Core"",%'

";
        }

        /// <summary>
        /// The class name and the new value differ:
        /// ScheduledTriggerFilters.CronScheduledTriggerFilter becomes
        /// "FilterType":"CronExpressionSchedule".
        /// </summary>
        string QueryToFixProjectTriggerFilter(string filterClassName, string enumValue)
        {
            return $@"
UPDATE [dbo].[ProjectTrigger] 
	SET JSON = REPLACE(JSON, '""$type"":""Octopus.Core.Model.Projects.ProjectTrigger.{filterClassName}, Octopus.Core"",','""FilterType"":""{enumValue}"",')
            WHERE JSON LIKE '%""$type"":""Octopus.Core.Model.Projects.ProjectTrigger.{filterClassName}, Octopus.Core"",%'

";
        }

        /// <summary>
        /// The class name is the value plus "Action". For RunRunbook, the text
        /// "$type":"Octopus.Core.Model.Projects.ProjectTrigger.RunRunbookAction, Octopus.Core",
        /// becomes "ActionType":"RunRunbook",.
        /// </summary>
        string QueryToFixProjectTriggerAction(string actionTypeEnumValue)
        {
            return $@"
UPDATE [dbo].[ProjectTrigger] 
	SET JSON = REPLACE(JSON, '""$type"":""Octopus.Core.Model.Projects.ProjectTrigger.{actionTypeEnumValue}Action, Octopus.Core"",','""ActionType"":""{actionTypeEnumValue}"",')
            WHERE JSON LIKE '%""$type"":""Octopus.Core.Model.Projects.ProjectTrigger.{actionTypeEnumValue}Action, Octopus.Core"",%'

";
        }
    }
}
