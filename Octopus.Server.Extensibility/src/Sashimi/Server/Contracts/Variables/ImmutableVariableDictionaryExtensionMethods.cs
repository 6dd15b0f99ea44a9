using System;

namespace Octopus.Server.Extensibility.Sashimi.Server.Contracts.Variables;

public static class ImmutableVariableDictionaryExtensionMethods
{
    /// <summary>The variable's value; a variable that is not set, or is blank, is an error.</summary>
    public static string GetOrThrow(this IImmutableVariableDictionary variables, string name)
    {
        var value = variables.Get(name);
        if (string.IsNullOrWhiteSpace(value))
            throw new InvalidOperationException($"The variable '{name}' is required but was not set.");
        return value;
    }
}
