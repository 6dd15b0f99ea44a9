/*
 * Names the project and package version to deploy as a child release, with optional injected
 * variables and an optional deployment condition. Project id and version are plain strings rather
 * than typed ids.
 */
using System.Collections.Generic;
using Octopus.Data.Model;

namespace Octopus.Core.MessageContracts.ServiceBus.ChildDeployments
{
    public class DeployReleaseVariablesDto
    {
        public DeployReleaseVariablesDto(string projectId, string packageVersion,
            IReadOnlyDictionary<string, SensitiveString>? variablesToInject,
            string? deploymentCondition)
        {
            ProjectId = projectId;
            PackageVersion = packageVersion;
            // Values are SensitiveString; null means no variables are injected, which differs from
            // an empty dictionary only if readers check for null.
            VariablesToInject = variablesToInject;
            // Null means no condition was given.
            DeploymentCondition = deploymentCondition;
        }

        public string ProjectId { get; }
        public string PackageVersion { get; }
        public IReadOnlyDictionary<string, SensitiveString>? VariablesToInject { get; }
        public string? DeploymentCondition { get; }
    }
}
