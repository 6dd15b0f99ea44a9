using Octopus.Server.Extensibility.Sashimi.Server.Contracts.ActionHandlers;

namespace Octopus.Server.Extensibility.Sashimi.Server.Contracts.CommandBuilders;

/// <summary>
/// Builds the command spec sent to the script runner: the tool command, its arguments, the
/// variables and the data files that go with it.
/// </summary>
public interface ICalamariCommandBuilder : IActionHandlerCommand
{
    ICalamariCommandBuilder WithArgument(string name, string? value = null);
    ICalamariCommandBuilder WithVariable(string name, string? value, bool sensitive = false);
    ICalamariCommandBuilder WithDataFileNoBom(string content, string fileName);
    ICalamariCommandBuilder WithStagedPackageArgument();
    ICalamariCommandBuilder ForceIgnoreActionContainerDetails();
}
