using System;

namespace Octopus.Server.Extensibility.Extensions.Infrastructure.Configuration
{
    /// <summary>
    /// One option of the configure command: its name (as in "--name=value"), its help text and what
    /// it does with the value given.
    /// </summary>
    public class ConfigureCommandOption
    {
        public ConfigureCommandOption(string name, string description, Action<string> action)
        {
            Name = name;
            Description = description;
            Action = action;
        }

        public string Name { get; }
        public string Description { get; }
        public Action<string> Action { get; }
    }
}
