/*
 * Gathers what creating a channel needs: space, project and name, each marked required, plus an
 * optional description. The null! defaults only quiet nullable analysis; each required property
 * stays null until a caller or binder sets it.
 */
using System.ComponentModel.DataAnnotations;
using Octopus.Server.MessageContracts.Attributes;
using Octopus.Server.MessageContracts.Features.Spaces;

namespace Octopus.Server.MessageContracts.Features.Projects.Channels;

/// <summary>Creates a channel of a project, in the space the route names.</summary>
public class CreateChannelCommand : ICommand<CreateChannelCommand, CreateChannelResponse>, ISpaceScopedCreateCommand
{
    [Required]
    public SpaceId SpaceId { get; set; } = null!;

    /// <summary>
    /// When this is null at validation, the message given here is what gets reported.
    /// </summary>
    [Required(ErrorMessage = "Please specify the project the channel belongs to.")]
    public ProjectId ProjectId { get; set; } = null!;

    [Required(ErrorMessage = "Please specify a name for the channel.")]
    public string Name { get; set; } = null!;

    [Optional]
    public string? Description { get; set; }
}
