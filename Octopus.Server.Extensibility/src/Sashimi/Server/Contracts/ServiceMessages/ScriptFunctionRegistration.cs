using System.Collections.Generic;

namespace Octopus.Server.Extensibility.Sashimi.Server.Contracts.ServiceMessages;

/// <summary>A function that scripts can call to send a service message with the named parameters.</summary>
public class ScriptFunctionRegistration
{
    public ScriptFunctionRegistration(string name, string description, string serviceMessageName, IDictionary<string, FunctionParameter> parameters)
    {
        Name = name;
        Description = description;
        ServiceMessageName = serviceMessageName;
        Parameters = parameters;
    }

    public string Name { get; }
    public string Description { get; }
    public string ServiceMessageName { get; }
    public IDictionary<string, FunctionParameter> Parameters { get; }
}
