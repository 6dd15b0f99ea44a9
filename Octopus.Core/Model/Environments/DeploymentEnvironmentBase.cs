/*
 * The shared base of the deployment environment kinds: it holds the id, name, slug, extension
 * settings and environment tags. It keeps no space itself, so ChangeSpaceId throws unless a
 * subclass overrides it.
 */
using Octopus.Server.MessageContracts.Features.Spaces;
using Octopus.Core.Persistence.Slugs;
using Octopus.Core.Model.EnvironmentTags;
using System.Linq;
using System.Collections.Generic;
using Octopus.Data.Model;
using Octopus.Server.MessageContracts;

namespace Octopus.Core.Model.Environments
{
    public class DeploymentEnvironmentBase : IId, INamed, IHaveSlug, Server.MessageContracts.Features.DeploymentEnvironments.IDeploymentEnvironment
    {
        public DeploymentEnvironmentBase(string id, string name)
        {
            Id = id;
            Name = name;
        }

        public string Id { get; private set; }
        public string Name { get; }
        public List<ExtensionSettingsValues> ExtensionSettings { get; } = new();
        public string Slug { get; init; } = string.Empty;
        /// <summary>
        /// ChangeTags swaps in a new list built from the given tags, so later changes to the
        /// caller's sequence do not reach this environment.
        /// </summary>
        public List<EnvironmentTag> EnvironmentTags { get; private set; } = new();

        /// <summary>
        /// This is lazy: each enumeration reads the current tag list, even after ChangeTags has
        /// replaced it.
        /// </summary>
        public IEnumerable<string> GetTagIds() => EnvironmentTags.Select(t => t.TagId);
        public void ChangeTags(IEnumerable<EnvironmentTag> tags) => EnvironmentTags = tags.ToList();

        /// <summary>Each kind of environment kept in a space moves to another one.</summary>
        public virtual void ChangeSpaceId(SpaceId spaceId) => throw new System.NotSupportedException($"A {GetType().Name} belongs to no space.");
    }
}
