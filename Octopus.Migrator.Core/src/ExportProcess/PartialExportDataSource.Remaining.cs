using System.Linq;
using Octopus.Core.Model.Environments;
using Octopus.Core.Model.Policies;
using Octopus.Core.Model.Projects;
using Octopus.Core.Model.ServerTasks;

namespace Octopus.Migrator.Core.ExportProcess;

public partial class PartialExportDataSource
{
    /// <summary>
    /// The environments the exported projects' lifecycles promote to; a lifecycle with no phases
    /// promotes to every environment of its space.
    /// </summary>
    StaticDeploymentEnvironment[] LazyEnvironments()
    {
        systemLog.Info("Loading environments...");
        var lifecyclesValue = lifecycles.Value;
        var spaceIds = projects.Select(p => p.SpaceId).Distinct().ToList();
        var environmentIds = lifecyclesValue.SelectMany(l => l.Phases).SelectMany(p => p.AutomaticDeploymentTargets.Concat(p.OptionalDeploymentTargets)).Select(id => id.Value).ToHashSet();
        var allSpaceEnvironments = lifecyclesValue.Any(l => l.Phases.Count == 0);
        return transaction.Query<StaticDeploymentEnvironment>().AsEnumerable()
            .Where(e => spaceIds.Contains(e.SpaceId) && (allSpaceEnvironments || environmentIds.Contains(e.Id)))
            .ToArray();
    }

    /// <summary>The saved versions of the step templates the exported processes use.</summary>
    public ActionTemplateVersion[] GetActionTemplateVersions()
    {
        systemLog.Info("Loading action template versions...");
        var actionTemplateIds = GetActionTemplates().Select(t => t.Id).ToList();
        return transaction.Query<ActionTemplateVersion>().Where(v => actionTemplateIds.Contains(v.LatestActionTemplateId)).ToArray();
    }

    /// <summary>The machine policies of the exported deployment targets and workers.</summary>
    public MachinePolicy[] GetMachinePolicies()
    {
        systemLog.Info("Loading machine policies...");
        var policyIds = GetMachines().Select(m => m.MachinePolicyId).Concat(GetWorkers().Select(w => w.MachinePolicyId)).Where(id => id != null).Distinct().ToList();
        return transaction.Query<MachinePolicy>().Where(p => policyIds.Contains(p.Id)).ToArray();
    }

    /// <summary>The server tasks of the exported deployments, whose logs go with them.</summary>
    public ServerTask[] GetServerTasks()
    {
        systemLog.Info("Loading server tasks...");
        var taskIds = GetDeployments().Select(d => d.TaskId).ToList();
        return transaction.Query<ServerTask>().Where(t => taskIds.Contains(t.Id)).ToArray();
    }
}
