/*
 * Holds the run-script command name as one shared constant for callers.
 */
namespace Octopus.Server.Extensibility.Sashimi.Server.Contracts.CommandBuilders;

public static class KnownCalamariCommands
{
    public const string RunScript = "run-script";
}
