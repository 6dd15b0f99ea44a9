/*
 * Carries a request to deploy one release of a project to one environment for tenants, chosen by
 * tenant name or by tenant tag. It is paired with CreateDeploymentTenantedResponseV1 through the
 * generic base. Space and project go up through the base constructor, and this class adds the
 * release, the environment, the tenant selectors and two optional switches.
 */
using System.ComponentModel.DataAnnotations;
using Octopus.Server.MessageContracts.Base;
using Octopus.Server.MessageContracts.Base.Attributes;
using Octopus.Server.MessageContracts.Features.DeploymentEnvironments;
using Octopus.Server.MessageContracts.Features.Projects;
using Octopus.Server.MessageContracts.Features.Spaces;
using Octopus.Server.MessageContracts.Features.Tenants;
using Octopus.Server.MessageContracts.Features.TagSets;

namespace Octopus.Server.Extensibility.Projects.CreateExecutions.MessageContracts
{
    public class CreateDeploymentTenantedCommandV1 : CreateExecutionCommandBaseV1<CreateDeploymentTenantedCommandV1, CreateDeploymentTenantedResponseV1>
    {
        /// <summary>
        /// Property initializers run before any constructor body. A command built through the
        /// protected constructor keeps these empty arrays, while the public constructor overwrites
        /// them with its arguments, null included.
        /// </summary>
        [Optional]
        public TenantName[] Tenants { get; set; } = System.Array.Empty<TenantName>();

        [Optional]
        public TagCanonicalName[] TenantTags { get; set; } = System.Array.Empty<TagCanonicalName>();

        protected CreateDeploymentTenantedCommandV1()
        {
        }

        public CreateDeploymentTenantedCommandV1(
            SpaceIdOrName spaceIdOrName,
            SpaceId spaceId,
            ProjectName projectName,
            DeploymentEnvironmentName environmentName,
            TenantName[] tenants,
            TagCanonicalName[] tenantTags,
            string releaseVersion) : base(spaceIdOrName, spaceId, projectName)
        {
            ReleaseVersion = releaseVersion;
            EnvironmentName = environmentName;
            Tenants = tenants;
            TenantTags = tenantTags;
        }

        /// <summary>
        /// RequiredAttribute rejects null and, by default, empty or whitespace strings, so a
        /// release version of "" fails validation.
        /// </summary>
        [Required(ErrorMessage = "Please specify the release to deploy.")]
        public string ReleaseVersion { get; set; }

        [Required(ErrorMessage = "Please specify the deployment environment.")]
        public DeploymentEnvironmentName EnvironmentName { get; set; }

        [Optional]
        public bool? ForcePackageRedeployment { get; set; }

        [Optional]
        public bool? UpdateVariableSnapshot { get; set; }
    }
}
