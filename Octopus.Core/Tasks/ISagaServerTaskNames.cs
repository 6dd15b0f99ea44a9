using System.Collections.Generic;

namespace Octopus.Core.Tasks
{
    /// <summary>The names of the server tasks whose work a saga does, not the task engine.</summary>
    public interface ISagaServerTaskNames
    {
        IEnumerable<string> GetNames();
    }
}
