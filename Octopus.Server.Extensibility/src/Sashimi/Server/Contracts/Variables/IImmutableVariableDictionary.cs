using System.Collections.Generic;

namespace Octopus.Server.Extensibility.Sashimi.Server.Contracts.Variables;

/// <summary>Variables read by name, evaluated; <see cref="GetRaw"/> gives the value unevaluated.</summary>
public interface IImmutableVariableDictionary
{
    string? Get(string name, string? defaultValue = null);
    string? GetRaw(string name);
    bool GetFlag(string name, bool defaultValue = false);
    List<string> GetStrings(string name, params char[] separators);
    string? EvaluateIgnoringErrors(string? expression);
}
