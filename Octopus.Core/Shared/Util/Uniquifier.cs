using System;

namespace Octopus.Shared.Util;

public static class Uniquifier
{
    /// <summary>
    /// The input itself when it is not in use, else the input with the first free "-1", "-2", …
    /// appended.
    /// </summary>
    public static string UniquifyString(string input, Func<string, bool> isInUse)
    {
        var candidate = input;
        for (var i = 1; isInUse(candidate); i++)
            candidate = $"{input}-{i}";
        return candidate;
    }
}
