/*
 * A ControlledFailureException whose message is "Missing dependency " followed by the same string
 * stored in Dependency.
 */
using Octopus.Shared;

namespace Octopus.Migrator.Core.ImportProcess
{
    public class MissingDependencyException : ControlledFailureException
    {
        public MissingDependencyException(string dependency) : base("Missing dependency " + dependency)
        {
            Dependency = dependency;
        }

        public string Dependency { get; set; }
    }
}
