/*
 * Declares the Azure CLI deployment tool by giving its base class a tool id, a package id and the
 * relative folder AzureCLI\wbin.
 */
using Octopus.Server.Extensibility.Extensions.Infrastructure.Configuration;
using Octopus.Server.Extensibility.Sashimi.Server.Contracts.DeploymentTools;

namespace Octopus.Kubernetes
{
    public class AzureCliDeploymentTool : InPathDeploymentTool
    {
        public AzureCliDeploymentTool() : base(new DeploymentToolId("Kubernetes.Octopus.Dependencies.AzureCLI"), "Octopus.Dependencies.AzureCLI", @"AzureCLI\wbin")
        {
        }
    }
}
