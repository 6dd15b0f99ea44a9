/*
 * The kind of a connectivity check message, such as error or success.
 */
namespace Octopus.Server.Extensibility.Resources.Configuration;

public enum ConnectivityCheckMessageCategory
{
    Info,
    Warning,
    Error,
    Success,
    ErrorShortCircuit
}
