/*
 * Holds a project's stored record: its identity and space, group, lifecycle, included library
 * variable sets, where its process is kept, automatic release settings, logo, tags, parameter
 * templates and provisioning runbooks. Much of the state has private setters and changes only
 * through the Change methods, each of which replaces a value whole rather than editing it in
 * place. The logo's key and mime type are set or cleared together, and the feature toggle signing
 * key is generated once and then kept.
 */
using System;
using Octopus.Server.MessageContracts.Features.Projects.Runbooks;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Linq;
using Octopus.Core.Model.ProjectTags;
using Octopus.Core.Model.Spaces;
using Octopus.Core.Persistence.Slugs;
using Octopus.Data.Model;
using Octopus.Server.MessageContracts;
using Octopus.Server.MessageContracts.Features.Projects;
using Octopus.Server.MessageContracts.Features.Spaces;

namespace Octopus.Core.Model.Projects
{
    public class Project : IId, INamed, IMayHaveSpace, IProject, IHaveLogo, IHaveSlug
    {
        public Project(string id, string name, SpaceId spaceId)
        {
            Id = id;
            Name = name;
            SpaceId = spaceId;
        }

        public string Id { get; private set; }
        public string Name { get; }
        public List<ExtensionSettingsValues> ExtensionSettings { get; } = new();
        public SpaceId SpaceId { get; private set; }
        public string? VariableSetId { get; set; }
        public bool CombineHealthAndSyncStatusInDashboardLiveStatus { get; set; }
        public string? ProjectGroupId { get; set; }
        public string? LifecycleId { get; set; }
        public ReferenceCollection IncludedLibraryVariableSetIds { get; private set; } = new();
        public PersistenceSettings? PersistenceSettings { get; init; }
        public bool AutoCreateRelease { get; set; }
        public ReleaseCreationStrategy ReleaseCreationStrategy { get; set; } = new();
        public LogoAttachmentKey? LogoAttachmentKey { get; private set; }
        public LogoAttachmentMimeType? LogoAttachmentMimeType { get; private set; }
        /// <summary>Signs the client identifiers that feature toggles are evaluated for, so they cannot be forged.</summary>
        public string? FeatureToggleClientIdentifierSigningKey { get; private set; }

        public void ChangeLifecycleId(string? lifecycleId) => LifecycleId = lifecycleId;
        public void ChangeProjectGroupId(string? projectGroupId) => ProjectGroupId = projectGroupId;
        /// <summary>
        /// Replaces the collection reference, so the caller's collection becomes the project's own.
        /// </summary>
        public void ChangeIncludedLibraryVariableSetIds(ReferenceCollection ids) => IncludedLibraryVariableSetIds = ids;
        /// <summary>
        /// One tuple assignment sets key and mime type together, and RemoveLogo clears both, so one
        /// is never present without the other.
        /// </summary>
        public void ChangeLogo(LogoAttachmentKey key, LogoAttachmentMimeType mimeType) => (LogoAttachmentKey, LogoAttachmentMimeType) = (key, mimeType);
        public void RemoveLogo() => (LogoAttachmentKey, LogoAttachmentMimeType) = (null, null);
        /// <summary>
        /// Generates a key only when none exists: 32 random bytes from a cryptographic generator,
        /// Base64-encoded into a 44-character string. A second call leaves the existing key
        /// untouched.
        /// </summary>
        public void InitializeFeatureToggleClientIdentifierSigningKey() => FeatureToggleClientIdentifierSigningKey ??= Convert.ToBase64String(RandomNumberGenerator.GetBytes(32));
        public string Slug { get; init; } = string.Empty;
        public string? ClonedFromProjectId { get; private set; }
        public RunbookId? ProvisioningRunbookId { get; private set; }
        public RunbookId? DeprovisioningRunbookId { get; private set; }
        public List<ActionTemplateParameter> Templates { get; init; } = [];
        public List<ProjectTag> ProjectTags { get; private set; } = [];
        public void ChangeSpaceId(SpaceId spaceId) => SpaceId = spaceId;
        public void ChangeAutoCreateRelease(bool autoCreateRelease) => AutoCreateRelease = autoCreateRelease;
        public void ChangeReleaseCreationStrategy(ReleaseCreationStrategy? strategy) => ReleaseCreationStrategy = strategy;
        public void ChangeClonedFromProjectId(string? projectId) => ClonedFromProjectId = projectId;
        /// <summary>
        /// A null runbook clears the id; otherwise the runbook's id string is converted to a
        /// RunbookId. The deprovisioning method below works the same way.
        /// </summary>
        public void ChangeProvisioningRunbook(Runbook? runbook) => ProvisioningRunbookId = runbook?.Id.Value.ToRunbookId();
        public void ChangeDeprovisioningRunbook(Runbook? runbook) => DeprovisioningRunbookId = runbook?.Id.Value.ToRunbookId();
        public IEnumerable<string> GetTagIds() => ProjectTags.Select(t => t.TagId);
        /// <summary>
        /// ToList copies the given tags into a new list, so the project does not share the caller's
        /// collection.
        /// </summary>
        public void ChangeTags(IEnumerable<ProjectTag> tags) => ProjectTags = tags.ToList();

        SpaceId? IMayHaveSpace.SpaceId => SpaceId;
    }
}
