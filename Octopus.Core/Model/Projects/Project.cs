using System.Collections.Generic;
using Octopus.Core.Model.Spaces;
using Octopus.Data.Model;
using Octopus.Server.MessageContracts;
using Octopus.Server.MessageContracts.Features.Projects;
using Octopus.Server.MessageContracts.Features.Spaces;

namespace Octopus.Core.Model.Projects
{
    public class Project : IId, INamed, IMayHaveSpace, IProject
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
        public ReferenceCollection IncludedLibraryVariableSetIds { get; init; } = new();
        public PersistenceSettings? PersistenceSettings { get; init; }

        SpaceId? IMayHaveSpace.SpaceId => SpaceId;
    }
}
