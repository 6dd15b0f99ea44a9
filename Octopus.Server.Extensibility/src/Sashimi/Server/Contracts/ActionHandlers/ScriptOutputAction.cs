using System.Collections.Generic;

namespace Octopus.Server.Extensibility.Sashimi.Server.Contracts.ActionHandlers;

/// <summary>
/// An action that a script asked the server to take through a service message in its output
/// (set a variable, create an artifact, ...): the message's name and its parameters.
/// </summary>
public class ScriptOutputAction
{
    public ScriptOutputAction(string name, IDictionary<string, string> properties)
    {
        Name = name;
        Properties = properties;
    }

    public string Name { get; }

    public IDictionary<string, string> Properties { get; }
}
