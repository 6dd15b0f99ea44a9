/*
 * Wraps an Octostache VariableDictionary as a read-only view. Named reads go through Octostache's
 * Get, raw reads scan the entries directly, and the list and expression helpers build on these.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Octostache;

namespace Octopus.Server.Extensibility.Sashimi.Server.Contracts.Variables;

/// <summary>
/// Step variables over an Octostache dictionary: values are evaluated when read.
/// </summary>
public class ImmutableVariableDictionary : IActionAndTargetScopedVariables
{
    readonly VariableDictionary variables;

    public ImmutableVariableDictionary(VariableDictionary variables)
    {
        this.variables = variables;
    }

    /// <summary>
    /// A null result from the dictionary falls back to defaultValue.
    /// </summary>
    public string? Get(string name, string? defaultValue = null) => variables.Get(name) ?? defaultValue;

    /// <summary>
    /// Scans the stored entries linearly, ignoring case; with no match, the default pair's Value is
    /// null.
    /// </summary>
    public string? GetRaw(string name) => variables.FirstOrDefault(v => string.Equals(v.Key, name, StringComparison.OrdinalIgnoreCase)).Value;

    public bool GetFlag(string name, bool defaultValue = false) => variables.GetFlag(name, defaultValue);

    public List<string> GetStrings(string name, params char[] separators)
    {
        var value = Get(name);
        if (string.IsNullOrWhiteSpace(value))
            return new List<string>();
        // With no separators given, it splits on commas. For example, " a, ,b " gives [a, b],
        // because entries are trimmed and the empty ones are dropped.
        return value.Split(separators.Length == 0 ? new[] { ',' } : separators, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).ToList();
    }

    public string? EvaluateIgnoringErrors(string? expression)
    {
        if (expression == null)
            return null;
        try
        {
            return variables.Evaluate(expression);
        }
        catch (Exception)
        {
            // When evaluation throws, the expression is returned unchanged.
            return expression;
        }
    }
}
