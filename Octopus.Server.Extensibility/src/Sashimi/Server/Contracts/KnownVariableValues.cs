/*
 * Nests constant variable values by area; here they are the three values a step's script source
 * may take: inline, a package, or a Git repository.
 */
namespace Octopus.Server.Extensibility.Sashimi.Server.Contracts;

public static class KnownVariableValues
{
    public static class Action
    {
        public static class Script
        {
            /// <summary>Where a step's script or YAML comes from.</summary>
            public static class ScriptSource
            {
                public const string Inline = "Inline";
                public const string Package = "Package";
                public const string GitRepository = "GitRepository";
            }
        }
    }
}
