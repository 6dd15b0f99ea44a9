/*
 * Returns the new channel's id and name, set once by the constructor and read-only afterwards.
 */
using System.ComponentModel.DataAnnotations;
using Octopus.Server.MessageContracts.Base;

namespace Octopus.Server.MessageContracts.Features.Projects.Channels;

/// <summary>The channel that was created.</summary>
public class CreateChannelResponse : IResponse
{
    /// <summary>
    /// Stores both values as given, with no null checks, so the Required marks are not enforced
    /// here.
    /// </summary>
    public CreateChannelResponse(ChannelId id, string name)
    {
        Id = id;
        Name = name;
    }

    [Required]
    public ChannelId Id { get; }

    [Required]
    public string Name { get; }
}
