using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using Octopus.Core.Model.Spaces;
using Octopus.Data.Model;
using Octopus.Server.MessageContracts;
using Octopus.Server.MessageContracts.Features.Projects;
using Octopus.Server.MessageContracts.Features.Spaces;

namespace Octopus.Core.Model.Projects
{
    public class Project : IId, INamed, IMayHaveSpace, IProject, IHaveLogo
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
        public SpaceId SpaceId { get; }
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
        public void ChangeIncludedLibraryVariableSetIds(ReferenceCollection ids) => IncludedLibraryVariableSetIds = ids;
        public void ChangeLogo(LogoAttachmentKey key, LogoAttachmentMimeType mimeType) => (LogoAttachmentKey, LogoAttachmentMimeType) = (key, mimeType);
        public void RemoveLogo() => (LogoAttachmentKey, LogoAttachmentMimeType) = (null, null);
        public void InitializeFeatureToggleClientIdentifierSigningKey() => FeatureToggleClientIdentifierSigningKey ??= Convert.ToBase64String(RandomNumberGenerator.GetBytes(32));

        SpaceId? IMayHaveSpace.SpaceId => SpaceId;
    }
}
