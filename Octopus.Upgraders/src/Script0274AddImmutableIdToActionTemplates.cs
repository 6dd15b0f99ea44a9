/*
 * Gives every action template and action template version that lacks an ImmutableId a new GUID
 * string stored in its JSON; export sets are left unchanged.
 */
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;
using DbUp.Engine.Output;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Octopus.Upgraders.CommonUpgraders.Actions;
using Octopus.Upgraders.CommonUpgraders.Actions.Wrappers;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0274AddImmutableIdToActionTemplates : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
        }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            var tablesToUpdate = new []
            {
                "ActionTemplate",
                "ActionTemplateVersion"
            };

            foreach (var table in tablesToUpdate)
            {
                // NEWID() is evaluated per row, so each template gets its own id, and the WHERE
                // clause skips rows that already have an ImmutableId.
                commandExecutor.ExecuteNonQuery(@$"UPDATE [{table}]
SET [JSON]=JSON_MODIFY([JSON], '$.ImmutableId', CONVERT(NVARCHAR(50), NEWID()))
WHERE JSON_VALUE([JSON], '$.ImmutableId') is NULL");
            }
        }
    }
}
