/*
 * Reply to CreateReleaseCommandV1, carrying the identifier and version string of the release. Both
 * values are marked Required and set together by the only constructor.
 */
using System.ComponentModel.DataAnnotations;
using Octopus.Server.MessageContracts.Base;
using Octopus.Server.MessageContracts.Features.Projects.Releases;

namespace Octopus.Server.Extensibility.Projects.CreateReleases.MessageContracts
{
    public class CreateReleaseResponseV1 : IResponse
    {
        public CreateReleaseResponseV1(ReleaseId releaseId, string releaseVersion)
        {
            ReleaseId = releaseId;
            ReleaseVersion = releaseVersion;
        }

        [Required]
        public ReleaseId ReleaseId { get; set; }

        [Required]
        public string ReleaseVersion { get; set; }
    }
}
