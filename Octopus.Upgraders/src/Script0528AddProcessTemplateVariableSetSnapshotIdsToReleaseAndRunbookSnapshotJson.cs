using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;
using Octopus.Versioning;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0528AddProcessTemplateVariableSetSnapshotIdsToReleaseAndRunbookSnapshotJson : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
        }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            // Adds an empty JSON array wherever the property is absent. JSON_QUERY makes it an
            // array rather than the string "[]", and in the check it finds an existing array,
            // which is left as it is.
            commandExecutor.ExecuteNonQuery($@"UPDATE [Release]
SET [JSON] = JSON_MODIFY([JSON], '$.ProcessTemplateVariableSetSnapshotIds', JSON_QUERY('[]'))
WHERE JSON_QUERY([JSON], '$.ProcessTemplateVariableSetSnapshotIds') is NULL");

            // Same change as for Release, applied to RunbookSnapshot documents.
            commandExecutor.ExecuteNonQuery($@"UPDATE [RunbookSnapshot]
SET [JSON] = JSON_MODIFY([JSON], '$.ProcessTemplateVariableSetSnapshotIds', JSON_QUERY('[]'))
WHERE JSON_QUERY([JSON], '$.ProcessTemplateVariableSetSnapshotIds') is NULL");
        }
    }
}
