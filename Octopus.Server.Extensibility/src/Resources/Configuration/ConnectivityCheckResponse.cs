using System.Collections.Generic;

namespace Octopus.Server.Extensibility.Resources.Configuration;

/// <summary>The outcome of an integration's connectivity test: the messages to show, in order.</summary>
public class ConnectivityCheckResponse
{
    public List<ConnectivityCheckMessage> Messages { get; } = new();

    public void AddMessage(ConnectivityCheckMessageCategory category, string message)
    {
        Messages.Add(new ConnectivityCheckMessage(category, message));
    }
}
