// Stand-in for the script runner's command builder (the runner is a machine the server commands, not
// rebuilt here): it records the command spec that a step handler builds, for the server to send.
using System.Collections.Generic;
using Octopus.Server.Extensibility.Sashimi.Server.Contracts.CommandBuilders;

namespace ScriptRunnerStandIn;

public class CalamariCommandBuilder : ICalamariCommandBuilder
{
    public CalamariCommandBuilder(string calamariFlavour, string toolCommand)
    {
        CalamariFlavour = calamariFlavour;
        ToolCommand = toolCommand;
    }

    public string CalamariFlavour { get; }
    public string ToolCommand { get; }
    public Dictionary<string, string?> Arguments { get; } = new();
    public Dictionary<string, (string? Value, bool Sensitive)> Variables { get; } = new();
    public Dictionary<string, string> DataFiles { get; } = new();
    public bool StagedPackage { get; private set; }
    public bool IgnoreActionContainerDetails { get; private set; }

    public ICalamariCommandBuilder WithArgument(string name, string? value = null)
    {
        Arguments[name] = value;
        return this;
    }

    public ICalamariCommandBuilder WithVariable(string name, string? value, bool sensitive = false)
    {
        Variables[name] = (value, sensitive);
        return this;
    }

    public ICalamariCommandBuilder WithDataFileNoBom(string content, string fileName)
    {
        DataFiles[fileName] = content;
        return this;
    }

    public ICalamariCommandBuilder WithStagedPackageArgument()
    {
        StagedPackage = true;
        return this;
    }

    public ICalamariCommandBuilder ForceIgnoreActionContainerDetails()
    {
        IgnoreActionContainerDetails = true;
        return this;
    }
}
