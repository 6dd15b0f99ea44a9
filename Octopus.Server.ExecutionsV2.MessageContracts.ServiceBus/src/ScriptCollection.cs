/*
 * Maps script syntaxes to script text as a dictionary. Its constructors build an empty, copied or
 * single-entry collection.
 */
using System.Collections.Generic;
using System.Linq;
using Octopus.Extensibility.Actions;
using Octopus.Variables;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus;

public class ScriptCollection: Dictionary<ScriptSyntax, string>
{
    public ScriptCollection()
    {
    }

    public ScriptCollection(IReadOnlyDictionary<ScriptSyntax, string> source) : base(source)
    {
    }

    public ScriptCollection(ScriptSyntax syntax, string script)
    {
        Add(syntax, script);
    }

    /// <summary>
    /// Only PowerShell and Bash map to a syntax. Any other shell throws NotSupportedException
    /// instead of returning false.
    /// </summary>
    public bool TryGetValue(SupportedShell shell, out string script)
    {
        var syntax = shell switch
        {
            SupportedShell.PowerShell => ScriptSyntax.PowerShell,
            SupportedShell.Bash => ScriptSyntax.Bash,
            _ => throw new System.NotSupportedException()
        };

        return TryGetValue(syntax, out script);
    }

    /// <summary>
    /// Requires exactly one entry. A collection holding both a PowerShell and a Bash script has a
    /// Count of 2, so this throws instead of returning text.
    /// </summary>
    public override string ToString()
    {
        if (Count != 1)
        {
            throw new System.Exception($"Cannot output script collection as a string: item count ({Count}) != 1");
        }

        return this.First().Value;
    }
}
