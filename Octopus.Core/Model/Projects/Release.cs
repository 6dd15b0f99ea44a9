using System.Collections.Generic;
using Octopus.Data.Model;
using Octopus.Server.MessageContracts.Features.Projects;
using Octopus.Server.MessageContracts.Features.Projects.Channels;
using Octopus.Server.MessageContracts.Features.Projects.Releases;

namespace Octopus.Core.Model.Projects
{
    public class Release : IId<ReleaseId>
    {
        public Release(ReleaseId id, string version, ProjectId projectId)
        {
            Id = id;
            Version = version;
            ProjectId = projectId;
        }

        public ReleaseId Id { get; }
        public string Version { get; }
        public ProjectId ProjectId { get; }
        public string? ReleaseNotes { get; set; }
        public ChannelId? ChannelId { get; set; }
        public DeploymentProcessIdentifier? ProjectDeploymentProcessSnapshotId { get; set; }
        public string? ProjectVariableSetSnapshotId { get; set; }
        public List<LibraryVariableSetSnapshot> LibraryVariableSetSnapshots { get; init; } = [];
    }
}
