using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Octopus.Core.Model.Exceptions;
using Octopus.Core.Model.Projects;
using Octopus.Core.Persistence;
using Octopus.Server.Extensibility.Mediator;
using Octopus.Server.Extensibility.Projects.CreateReleases.MessageContracts;
using Octopus.Server.MessageContracts.Features.Projects;
using Octopus.Server.MessageContracts.Features.Projects.Channels;
using Octopus.Server.MessageContracts.Features.Projects.Releases;

namespace Octopus.Core.Features.Projects.Releases;

/// <summary>
/// Creates a release of the named project in the named channel (or the project's first channel)
/// with the version given; a version the project already has is refused, or its release answered
/// when the command says to ignore it.
/// </summary>
public class CreateReleaseCommandV1Handler : IHandleCommand<CreateReleaseCommandV1, CreateReleaseResponseV1>
{
    readonly IDocumentStore<Project, string> projects;
    readonly IDocumentStore<Channel, string> channels;
    readonly IDocumentStore<Release, ReleaseId> releases;

    public CreateReleaseCommandV1Handler(IDocumentStore<Project, string> projects, IDocumentStore<Channel, string> channels, IDocumentStore<Release, ReleaseId> releases)
    {
        this.projects = projects;
        this.channels = channels;
        this.releases = releases;
    }

    public async Task<CreateReleaseResponseV1> Handle(CreateReleaseCommandV1 command, CancellationToken cancellationToken)
    {
        var project = projects.Query().AsEnumerable()
                          .SingleOrDefault(p => p.SpaceId == command.SpaceId && string.Equals(p.Name, command.ProjectName.Value, StringComparison.OrdinalIgnoreCase))
                      ?? throw new EntityNotFoundException($"The project '{command.ProjectName}' was not found in space {command.SpaceId}.");
        var projectId = project.Id.ToProjectId();

        var projectChannels = channels.Query().Where(c => c.ProjectId == projectId).ToList();
        var channel = command.ChannelName == null
            ? projectChannels.FirstOrDefault()
            : projectChannels.SingleOrDefault(c => string.Equals(c.Name, command.ChannelName.Value, StringComparison.OrdinalIgnoreCase))
              ?? throw new EntityNotFoundException($"The channel '{command.ChannelName}' was not found in project '{project.Name}'.");

        if (string.IsNullOrWhiteSpace(command.ReleaseVersion))
            throw new DomainException("Please specify the version of the release.");

        var existing = releases.Query().FirstOrDefault(r => r.ProjectId == projectId && r.Version == command.ReleaseVersion);
        if (existing != null)
        {
            if (command.IgnoreIfAlreadyExists)
                return new CreateReleaseResponseV1(existing.Id, existing.Version);
            throw new DomainException($"A release with version {command.ReleaseVersion} already exists for project '{project.Name}'.");
        }

        var release = new Release(await releases.AllocateId(cancellationToken), command.ReleaseVersion, projectId)
        {
            ReleaseNotes = command.ReleaseNotes,
            ChannelId = channel?.Id.ToChannelId()
        };
        await releases.Add(release, cancellationToken);

        return new CreateReleaseResponseV1(release.Id, release.Version);
    }
}
