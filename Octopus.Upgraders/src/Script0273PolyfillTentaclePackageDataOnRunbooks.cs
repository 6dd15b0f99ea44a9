/*
 * Backfills legacy package properties on Octopus.TentaclePackage actions in runbook processes from
 * their package reference. Both upgrade paths are handed to a wrapper script that the constructor
 * builds once around the nested action upgrader. That upgrader declares through Affects and
 * ActionType which actions it applies to, and it rewrites one action at a time.
 */
using System.Linq;
using Newtonsoft.Json.Linq;
using Octopus.Upgraders.CommonUpgraders.Actions;
using Octopus.Upgraders.CommonUpgraders.Actions.Wrappers;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0273PolyfillTentaclePackageDataOnRunbooks : UpgradeScript
    {
        private readonly RunbookProcessActionUpgraderWrapperScript wrapper;

        public Script0273PolyfillTentaclePackageDataOnRunbooks()
        {
            this.wrapper = new RunbookProcessActionUpgraderWrapperScript(
                new TentaclePackageActionUpgrader());
        }

        public override void UpgradeExportSet(Octopus.Upgraders.ExportSet.IExportSet exportSet, ExportSetUpgradeContext context)
        {
            this.wrapper.UpgradeExportSet(exportSet, context);
        }

        public override void UpgradeSql(Octopus.Core.Initialization.IDbCommandExecutor commandExecutor, DbUp.Engine.Output.IUpgradeLog log)
        {
            this.wrapper.UpgradeSql(commandExecutor, log);
        }

        private class TentaclePackageActionUpgrader : ISpecificActionJsonUpgrader
        {
            public AffectsActionsIn Affects => AffectsActionsIn.RunbookProcess;
            public string ActionType => "Octopus.TentaclePackage";

            public void UpgradeAction(Newtonsoft.Json.Linq.JObject action)
            {
                // Single() throws unless Packages holds exactly one entry, so each action must
                // carry exactly one package reference.
                var package = action["Packages"]!.Value<Newtonsoft.Json.Linq.JArray>()!.Single()
                    .Value<Newtonsoft.Json.Linq.JObject>()!;

                // PackageId and FeedId are copied verbatim from the package reference into the
                // action's properties.
                action["Properties"]!["Octopus.Action.Package.PackageId"] =
                    package["PackageId"]!.Value<string>();
                action["Properties"]!["Octopus.Action.Package.FeedId"] =
                    package["FeedId"]!.Value<string>();
                // DownloadOnTentacle becomes "True" only when AcquisitionLocation is
                // "ExecutionTarget"; any other location gives "False".
                action["Properties"]!["Octopus.Action.Package.DownloadOnTentacle"] =
                    package["AcquisitionLocation"]!.Value<string>()! == "ExecutionTarget"
                        ? "True"
                        : "False";
            }
        }
    }
}
