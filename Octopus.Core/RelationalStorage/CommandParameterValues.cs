using System.Collections.Generic;

namespace Octopus.Core.RelationalStorage;

/// <summary>The named values of a SQL command's parameters.</summary>
public class CommandParameterValues : Dictionary<string, object?>
{
}
