using System.Collections.Generic;
using Octopus.Data.Model;
using Octopus.Server.MessageContracts;

namespace Octopus.Core.Model.Environments
{
    public class DeploymentEnvironmentBase : IId, INamed, Server.MessageContracts.Features.DeploymentEnvironments.IDeploymentEnvironment
    {
        public DeploymentEnvironmentBase(string id, string name)
        {
            Id = id;
            Name = name;
        }

        public string Id { get; private set; }
        public string Name { get; }
        public List<ExtensionSettingsValues> ExtensionSettings { get; } = new();
    }
}
