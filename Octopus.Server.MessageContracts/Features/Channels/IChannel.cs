namespace Octopus.Server.MessageContracts.Features.Channels;

/// <summary>The document of a channel of a project; its id prefix is that of the non-abstract documents that implement it.</summary>
public interface IChannel
{
}
