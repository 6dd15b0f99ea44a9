/*
 * Provides the cluster discovery action, which is hidden from the step picker and does not run on
 * a deployment target. Its command is a plain CalamariStandard "kubernetes-target-discovery" call
 * with no variables, scripts or data files added.
 */
using System.Collections.Generic;
using Octopus.Server.Extensibility.HostServices.Diagnostics;
using Octopus.Server.Extensibility.HostServices.Model;
using Octopus.Server.Extensibility.Sashimi.Server.Contracts.ActionHandlers;
using Octopus.Server.Extensibility.Sashimi.Server.Contracts.CommandBuilders;

namespace Octopus.Kubernetes.ActionHandler
{
    internal class KubernetesDiscoveryActionHandler : KubernetesBaseActionHandler, IActionHandler
    {
        public override string Id => SpecialVariables.Action.Kubernetes.Discovery;
        public string Name => "Discover Kubernetes Clusters";
        public string Description => "Discover available Kubernetes Clusters.";
        public string Keywords => "k8s,kubernetes";
        public bool ShowInStepTemplatePickerUI => false;
        public bool WhenInAChildStepRunInTheContextOfTheTargetMachine => false;
        public bool CanRunOnDeploymentTarget => false;
        public ActionHandlerCategory[] Categories => [ActionHandlerCategory.BuiltInStep, KubernetesConstants.KubernetesActionHandlerCategory];
        public IEnumerable<string>? Features => null;

        /// <summary>
        /// Unlike the other handlers here, this command does not check the target type and does not
        /// use the Kubernetes base builder; GetCommand returns it unchanged.
        /// </summary>
        internal ICalamariCommandBuilder BuildCommand(IActionHandlerContext context)
        {
            return context.CalamariCommand(Extensibility.Actions.Calamari.CalamariFlavours.CalamariStandard, "kubernetes-target-discovery");
        }

        public IActionHandlerCommand GetCommand(IActionHandlerContext context, ITaskLog taskLog)
        {
            return BuildCommand(context);
        }
    }
}
