namespace Octopus.Server.MessageContracts.Features.Machines;

/// <summary>How the server and a machine's agent talk: the server calls a listening agent (passive), or a polling agent calls the server (active).</summary>
public enum CommunicationStyle
{
    None,
    TentaclePassive,
    TentacleActive
}
