/*
 * Looks up the project by id within the command's space, allocates an id, stores a new channel for
 * that project, and answers with the channel's id and name. The space id written on the channel is
 * the project's own.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Octopus.Core.Model.Exceptions;
using Octopus.Core.Model.Projects;
using Octopus.Core.Persistence;
using Octopus.Server.Extensibility.Mediator;
using Octopus.Server.MessageContracts.Features.Projects.Channels;

namespace Octopus.Core.Features.Projects.Channels;

/// <summary>Stores a new channel of a project of the command's space.</summary>
public class CreateChannelCommandHandler : IHandleCommand<CreateChannelCommand, CreateChannelResponse>
{
    readonly IDocumentStore<Project, string> projects;
    readonly IDocumentStore<Channel, string> channels;

    public CreateChannelCommandHandler(IDocumentStore<Project, string> projects, IDocumentStore<Channel, string> channels)
    {
        this.projects = projects;
        this.channels = channels;
    }

    public async Task<CreateChannelResponse> Handle(CreateChannelCommand command, CancellationToken cancellationToken)
    {
        // Both id and space must match, so a project of another space is reported as not found
        // rather than given a channel.
        var project = projects.Query().SingleOrDefault(p => p.Id == command.ProjectId.Value && p.SpaceId == command.SpaceId)
                      ?? throw new EntityNotFoundException($"The project {command.ProjectId} was not found in space {command.SpaceId}.");

        var channel = new Channel(await channels.AllocateId(cancellationToken), command.Name, command.ProjectId, project.SpaceId)
        {
            Description = command.Description
        };
        await channels.Add(channel, cancellationToken);

        // The stored string id is turned back into a typed channel id for the response.
        return new CreateChannelResponse(channel.Id.ToChannelId(), channel.Name);
    }
}
