/*
 * Declares the Azure cmdlets deployment tool by giving its base class a tool id, a package id,
 * three relative PowerShell folders in the listed order, and an empty final list.
 */
using Octopus.Server.Extensibility.Extensions.Infrastructure.Configuration;
using Octopus.Server.Extensibility.Sashimi.Server.Contracts.DeploymentTools;

namespace Octopus.Kubernetes
{
    public class AzureCmdletsDeploymentTool : BoostrapperModuleDeploymentTool
    {
        public AzureCmdletsDeploymentTool() : base(new DeploymentToolId("Kubernetes.Octopus.Dependencies.AzureCmdlets"), "Octopus.Dependencies.AzureCmdlets", [
            @"Powershell\Azure.Storage\4.2.1", @"Powershell\Azure\5.1.2", "Powershell"
        ], [])
        {
        }

    }
}
