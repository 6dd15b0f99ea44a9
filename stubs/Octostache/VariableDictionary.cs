// Stand-in for Octostache (the product's maker's variable substitution library, not served):
// variables set by name (case-insensitively, a later Set replacing an earlier one) and text in
// which each #{Name} is replaced by that variable's value. Names may be built from other
// variables (#{Endpoint[#{Region}]}), values may refer to other variables, "##{" stands for a
// literal "#{", and a reference to a missing variable, or one that refers back to itself, is
// left in the text as it was written.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

namespace Octostache;

public class VariableDictionary : IEnumerable<KeyValuePair<string, string?>>
{
    readonly Dictionary<string, string?> variables = new(StringComparer.OrdinalIgnoreCase);

    public void Set(string name, string? value) => variables[name] = value;

    /// <summary>The variable's value with its references substituted; null when it is not set.</summary>
    public string? Get(string name)
        => variables.TryGetValue(name, out var value) ? Substitute(value, new HashSet<string>(StringComparer.OrdinalIgnoreCase) { name }) : null;

    public string Evaluate(string expression) => Substitute(expression, new HashSet<string>(StringComparer.OrdinalIgnoreCase))!;

    /// <summary>
    /// True for a value of "True", false for "False" or an empty value, the default when the
    /// variable is not set; any other value is an error.
    /// </summary>
    public bool GetFlag(string name, bool defaultValueIfUnset = false)
    {
        var value = Get(name);
        if (value == null) return defaultValueIfUnset;
        if (value.Trim().Length == 0) return false;
        return bool.TryParse(value.Trim(), out var flag)
            ? flag
            : throw new FormatException($"The value '{value}' of variable '{name}' is not a boolean");
    }

    public IEnumerator<KeyValuePair<string, string?>> GetEnumerator() => variables.GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

    string? Substitute(string? text, HashSet<string> evaluating)
    {
        if (string.IsNullOrEmpty(text) || !text.Contains("#{")) return text;

        var result = new StringBuilder(text.Length);
        var position = 0;
        while (position < text.Length)
        {
            if (string.CompareOrdinal(text, position, "##{", 0, 3) == 0)
            {
                result.Append("#{");
                position += 3;
                continue;
            }

            if (string.CompareOrdinal(text, position, "#{", 0, 2) != 0)
            {
                result.Append(text[position++]);
                continue;
            }

            var close = FindClosingBrace(text, position + 2);
            if (close < 0)
            {
                result.Append(text, position, text.Length - position);
                break;
            }

            var token = text.Substring(position, close + 1 - position);
            var name = Substitute(token.Substring(2, token.Length - 3), evaluating)!.Trim();
            if (variables.TryGetValue(name, out var value) && evaluating.Add(name))
            {
                result.Append(Substitute(value, evaluating));
                evaluating.Remove(name);
            }
            else
            {
                result.Append(token);
            }

            position = close + 1;
        }

        return result.ToString();
    }

    // The '}' that closes a reference, past any references nested in its name; -1 when none does.
    static int FindClosingBrace(string text, int from)
    {
        var depth = 0;
        for (var i = from; i < text.Length; i++)
        {
            if (text[i] == '#' && i + 1 < text.Length && text[i + 1] == '{')
            {
                depth++;
                i++;
            }
            else if (text[i] == '}')
            {
                if (depth == 0) return i;
                depth--;
            }
        }

        return -1;
    }
}
