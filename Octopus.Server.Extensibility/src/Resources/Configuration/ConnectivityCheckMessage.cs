/*
 * One line of a connectivity test's result: its category and its text, both fixed at construction.
 */
namespace Octopus.Server.Extensibility.Resources.Configuration;

public class ConnectivityCheckMessage
{
    public ConnectivityCheckMessage(ConnectivityCheckMessageCategory category, string message)
    {
        Category = category;
        Message = message;
    }

    public ConnectivityCheckMessageCategory Category { get; }
    public string Message { get; }
}
