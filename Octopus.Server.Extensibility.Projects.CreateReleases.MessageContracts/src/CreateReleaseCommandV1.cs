/*
 * Defines the request message for creating a release in a project within a space. Through ICommand
 * it is paired with CreateReleaseResponseV1 as its reply type. Three identity members are marked
 * Required and set by the public constructor. Every other member is marked Optional and filled
 * only through its setter. These cover versions, channel, package and Git references, release
 * notes and two behaviour flags. The protected parameterless constructor lets a JSON deserializer
 * build an empty instance and then set properties.
 */
using System.ComponentModel.DataAnnotations;
using Octopus.Server.MessageContracts;
using Octopus.Server.MessageContracts.Base;
using Octopus.Server.MessageContracts.Base.Attributes;
using Octopus.Server.MessageContracts.Features.Projects;
using Octopus.Server.MessageContracts.Features.Projects.Channels;
using Octopus.Server.MessageContracts.Features.Spaces;
using Octopus.Server.MessageContracts.Git;

namespace Octopus.Server.Extensibility.Projects.CreateReleases.MessageContracts
{
    public class CreateReleaseCommandV1 : ISpaceScopedCreateCommand, ICommand<CreateReleaseCommandV1, CreateReleaseResponseV1>
    {
        // For JSON de-serialization
        protected CreateReleaseCommandV1()
        {
        }

        /// <summary>
        /// Assigns only the three required members, so each optional string or reference stays null
        /// and each flag stays false until set.
        /// </summary>
        public CreateReleaseCommandV1(SpaceId spaceId, SpaceIdOrName spaceIdOrName, ProjectName projectName)
        {
            SpaceId = spaceId;
            SpaceIdOrName = spaceIdOrName;
            ProjectName = projectName;
        }

        /// <summary>
        /// Unlike the two members below, this requirement has no custom error message.
        /// </summary>
        [Required]
        public SpaceId SpaceId { get; set; }

        [Required(ErrorMessage = "Please specify the space the project is in.")]
        public SpaceIdOrName SpaceIdOrName { get; set; }

        [Required(ErrorMessage = "Please specify the project to create the release for.")]
        public ProjectName ProjectName { get; set; }

        [Optional(ErrorMessage = "Please specify the version number of all packages to use for this release.")]
        public string PackageVersion { get; set; }

        [Optional] public string GitCommit { get; set; }
        [Optional] public GitUnknownRef GitRef { get; set; }

        [Optional] public string ReleaseVersion { get; set; }
        [Optional] public ChannelName ChannelName { get; set; }
        [Optional] public ReferenceCollection Packages { get; set; }
        [Optional] public ReferenceCollection GitResources { get; set; }

        [Optional] public string ReleaseNotes { get; set; }

        /// <summary>
        /// Being a bool, this reads as false whenever the payload omits it.
        /// </summary>
        [Optional] public bool IgnoreIfAlreadyExists { get; set; }

        /// <summary>
        /// Like IgnoreIfAlreadyExists, this defaults to false when not supplied.
        /// </summary>
        [Optional] public bool IgnoreChannelRules { get; set; }
        [Optional] public string PackagePrerelease { get; set; }
    }
}
