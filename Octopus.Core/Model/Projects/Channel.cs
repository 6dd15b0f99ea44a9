/*
 * A project's channel: id, name, project and space, plus an optional lifecycle, tenant tags and a
 * default flag. DefaultChannel builds the channel named Default with IsDefault set to true. The
 * name is fixed after construction, while the project, description, lifecycle and default flag
 * have public setters.
 */
using Octopus.Server.MessageContracts;
using Octopus.Server.MessageContracts.Features.TagSets;
using Octopus.Core.Model.Lifecycles;
using Octopus.Core.Model.Spaces;
using Octopus.Data.Model;
using Octopus.Server.MessageContracts.Features.Projects;
using Octopus.Server.MessageContracts.Features.Projects.Channels;
using Octopus.Server.MessageContracts.Features.Spaces;

namespace Octopus.Core.Model.Projects
{
    /// <summary>A channel of a project: a named line that its releases are created in.</summary>
    public class Channel : IId, INamed, IMayHaveSpace, Server.MessageContracts.Features.Channels.IChannel
    {
        public Channel(string id, string name, ProjectId projectId, SpaceId spaceId)
        {
            Id = id;
            Name = name;
            ProjectId = projectId;
            SpaceId = spaceId;
        }

        public string Id { get; private set; }
        /// <summary>
        /// Get-only, so it can be set only in the constructor.
        /// </summary>
        public string Name { get; }
        public ProjectId ProjectId { get; set; }
        public SpaceId SpaceId { get; private set; }
        public string Slug { get; init; } = string.Empty;
        /// <summary>
        /// Lifecycle unless another type is given at creation.
        /// </summary>
        public ChannelType Type { get; init; } = ChannelType.Lifecycle;
        public void ChangeSpaceId(SpaceId spaceId) => SpaceId = spaceId;
        public string? Description { get; set; }

        /// <summary>
        /// May be null; ChangeLifecycleId accepts null, which clears it.
        /// </summary>
        public LifecycleId? LifecycleId { get; set; }
        /// <summary>
        /// Public setter, so code other than DefaultChannel can change it as well.
        /// </summary>
        public bool IsDefault { get; set; }
        public ReferenceCollection TenantTags { get; init; } = new();

        /// <summary>The channel a project gets when it has none.</summary>
        public static Channel DefaultChannel(SpaceId spaceId, ProjectId projectId, ChannelId id) => new(id.Value, "Default", projectId, spaceId) { IsDefault = true };

        public void ChangeLifecycleId(LifecycleId? lifecycleId) => LifecycleId = lifecycleId;

        /// <summary>
        /// Exposes the non-null SpaceId as nullable for IMayHaveSpace.
        /// </summary>
        SpaceId? IMayHaveSpace.SpaceId => SpaceId;
    }
}
