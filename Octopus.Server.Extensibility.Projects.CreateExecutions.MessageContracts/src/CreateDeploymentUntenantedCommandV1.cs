/*
 * Carries a request to deploy one release of a project to one or more environments without
 * tenants. It is paired with CreateDeploymentUntenantedResponseV1 through the generic base, which
 * holds space, project and the shared execution options.
 */
using System.ComponentModel.DataAnnotations;
using Octopus.Server.MessageContracts.Base;
using Octopus.Server.MessageContracts.Base.Attributes;
using Octopus.Server.MessageContracts.Features.DeploymentEnvironments;
using Octopus.Server.MessageContracts.Features.Projects;
using Octopus.Server.MessageContracts.Features.Spaces;

namespace Octopus.Server.Extensibility.Projects.CreateExecutions.MessageContracts
{
    public class CreateDeploymentUntenantedCommandV1 : CreateExecutionCommandBaseV1<CreateDeploymentUntenantedCommandV1, CreateDeploymentUntenantedResponseV1>
    {
        protected CreateDeploymentUntenantedCommandV1()
        {
        }

        public CreateDeploymentUntenantedCommandV1(
            SpaceIdOrName spaceIdOrName,
            SpaceId spaceId,
            ProjectName projectName,
            DeploymentEnvironmentName[] environmentNames,
            string releaseVersion) : base(spaceIdOrName, spaceId, projectName)
        {
            ReleaseVersion = releaseVersion;
            EnvironmentNames = environmentNames;
        }

        /// <summary>
        /// The property is get-only, so only the public constructor sets it. A command built
        /// through the protected constructor leaves it null, and this Required check then fails.
        /// </summary>
        [Required(ErrorMessage = "Please specify the release to deploy.")]
        public string ReleaseVersion { get; }

        /// <summary>
        /// The empty-array default satisfies RequiredAttribute, which checks arrays only for null,
        /// so a command naming zero environments still passes this attribute.
        /// </summary>
        [Required(ErrorMessage = "Please specify the deployment environment(s).")]
        public DeploymentEnvironmentName[] EnvironmentNames { get; set; } = System.Array.Empty<DeploymentEnvironmentName>();

        [Optional]
        public bool? ForcePackageRedeployment { get; set; }

        [Optional]
        public bool? UpdateVariableSnapshot { get; set; }
    }
}
