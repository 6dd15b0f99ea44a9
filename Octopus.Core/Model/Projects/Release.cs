/*
 * Records a release of a project: its version, which also serves as its name, when it was
 * assembled, its channel and notes, and the ids of the frozen deployment process, project variable
 * set and library variable set snapshots it uses. SelectedPackages holds the package version
 * chosen for each action, and BuildInformation lists the work items of the package versions used.
 * The project, channel, space and process snapshot each have a Change method for later
 * reassignment.
 */
using System;
using System.Collections.Generic;
using Octopus.Data.Model;
using Octopus.Server.MessageContracts.Features.Projects;
using Octopus.Server.MessageContracts.Features.Projects.Channels;
using Octopus.Server.MessageContracts.Features.Projects.Releases;
using Octopus.Server.MessageContracts.Features.Spaces;

namespace Octopus.Core.Model.Projects
{
    public class Release : IId<ReleaseId>, ISnapshot, INamed
    {
        public Release(ReleaseId id, string version, ProjectId projectId)
        {
            Id = id;
            Version = version;
            ProjectId = projectId;
        }

        public ReleaseId Id { get; private set; }
        public string Version { get; }
        /// <summary>
        /// Unless assigned, a release belongs to the default space until ChangeSpaceId or the
        /// setter moves it.
        /// </summary>
        public SpaceId SpaceId { get; set; } = DefaultIdentifiers.DefaultSpaceId;
        public DateTimeOffset Assembled { get; set; }
        public ProjectId ProjectId { get; private set; }
        /// <summary>A release is named by its version.</summary>
        string INamed.Name => Version;
        public List<ReleasePackageVersionBuildInformation> BuildInformation { get; init; } = [];
        public string? ReleaseNotes { get; set; }
        public ChannelId? ChannelId { get; set; }
        public DeploymentProcessIdentifier? ProjectDeploymentProcessSnapshotId { get; set; }
        public string? ProjectVariableSetSnapshotId { get; set; }
        public List<LibraryVariableSetSnapshot> LibraryVariableSetSnapshots { get; set; } = [];
        public List<PackageStepVersion> SelectedPackages { get; init; } = [];

        public void ChangeProjectId(ProjectId projectId) => ProjectId = projectId;
        public void ChangeChannelId(ChannelId? channelId) => ChannelId = channelId;
        public void ChangeProjectDeploymentProcessSnapshotId(DeploymentProcessIdentifier? id) => ProjectDeploymentProcessSnapshotId = id;
        public void ChangeSpaceId(SpaceId spaceId) => SpaceId = spaceId;
    }
}
