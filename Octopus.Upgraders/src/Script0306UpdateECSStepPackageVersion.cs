/*
 * Moves aws-ecs actions in processes, runbooks, action templates and template versions to
 * StepPackageVersion 1.0.1. Their Inputs are replaced with a fresh default input object.
 */
using Newtonsoft.Json.Linq;
using Octopus.Upgraders.CommonUpgraders.Actions;

namespace Octopus.Upgraders.UpgradeScripts;

class Script0306UpdateECSStepPackageVersion : ISpecificActionJsonUpgrader
{
    public string ActionType => "aws-ecs";

    public AffectsActionsIn Affects => AffectsActionsIn.DeploymentProcess |
                                       AffectsActionsIn.RunbookProcess |
                                       AffectsActionsIn.ActionTemplate |
                                       AffectsActionsIn.ActionTemplateVersion;

    public void UpgradeAction(JObject actionJsonWithoutActionType)
    {
        // Overwrites any earlier version on every matched action.
        actionJsonWithoutActionType["StepPackageVersion"] = "1.0.1";
        // Replaces the existing Inputs entirely, so earlier values are discarded. Every action
        // starts from these defaults: one desired task, cpu 256, memory 512, health range 100 to
        // 200 percent, an empty service and container name, and waitUntilCompleted. The text uses
        // unquoted property names and trailing commas, which JObject.Parse accepts. Nested empty
        // ids in security groups and subnets are kept as single blank entries.
        actionJsonWithoutActionType["Inputs"] = JObject.Parse(@"{
    name: """",
    desiredCount: 1,
    networkConfiguration: { autoAssignPublicIp: true, securityGroupIds: [{ id: """" }], subnetIds: [{ id: """" }] },
    loadBalancerMappings: [],
    task: { cpu: 256, memory: 512, volumes: [] },
    containers: [
        {
            containerName: """",
            repositoryAuthentication: { type: ""default"" },
            memoryLimitSoft: null,
            memoryLimitHard: null,
            containerPortMappings: [],
            cpus: null,
            gpus: null,
            essential: true,
            entryPoint: null,
            command: null,
            workingDirectory: null,
            environmentFiles: [],
            environmentVariables: [],
            networkSettings: { disableNetworking: false, dnsSearchDomains: [], dnsServers: [], extraHosts: [] },
            containerStorage: { readOnlyRootFileSystem: false, mountPoints: [], volumeFrom: [] },
            containerLogging: { type: ""manual"", logDriver: ""<none>"", logOptions: [] },
            dockerLabels: [],
            healthCheck: { command: [] },
            dependencies: [],
            ulimits: [],
        },
    ],
    additionalTags: { enableEcsManagedTags: false, tags: [] },
    maximumHealthPercent: 200,
    minimumHealthPercent: 100,
    waitOption: { type: ""waitUntilCompleted"" },
}");
    }
}
