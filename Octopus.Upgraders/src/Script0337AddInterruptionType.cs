/*
 * Adds a required Type column to Interruption and fills it in for existing rows.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;
using Octopus.Versioning;

namespace Octopus.Upgraders.UpgradeScripts
{
    class Script0337AddInterruptionType : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context) { }
        
        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            // The column is added as nullable first so that existing rows can take it. It runs as
            // its own command so the column exists when the update batch is compiled.
            commandExecutor.ExecuteNonQuery(@"ALTER TABLE Interruption ADD Type nvarchar(50) NULL");

            // Every row is first set to ManualIntervention. Rows whose Title ends in " requires
            // failure guidance" are then set to GuidedFailure, so a title such as "Step requires
            // failure guidance" ends up GuidedFailure.
            commandExecutor.ExecuteNonQuery(
                @"
                    UPDATE Interruption 
                    SET Type = 'ManualIntervention'
                    
                    UPDATE Interruption 
                    SET Type = 'GuidedFailure'
                    WHERE Title like '% requires failure guidance'
                        
            ");

            // NOT NULL can only be applied once the update has filled Type on every row.
            commandExecutor.ExecuteNonQuery(@"ALTER TABLE Interruption ALTER COLUMN Type nvarchar(50) NOT NULL");
        }
    }
}
