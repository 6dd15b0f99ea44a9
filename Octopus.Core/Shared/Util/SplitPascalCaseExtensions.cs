/*
 * Inserts spaces into PascalCase text at word boundaries in one pass.
 */
using System.Text;

namespace Octopus.Shared.Util;

public static class SplitPascalCaseExtensions
{
    /// <summary>"DeploymentProcess" becomes "Deployment Process"; runs of capitals stay together.</summary>
    public static string SplitPascalCase(this string input)
    {
        var result = new StringBuilder(input.Length + 8);
        for (var i = 0; i < input.Length; i++)
        {
            var c = input[i];
            // A space goes before a capital that follows a lower-case letter, or before the last
            // capital of a run when lower case follows: "HTTPServer" becomes "HTTP Server".
            if (i > 0 && char.IsUpper(c) && (char.IsLower(input[i - 1]) || i + 1 < input.Length && char.IsLower(input[i + 1]) && char.IsUpper(input[i - 1])))
                result.Append(' ');
            result.Append(c);
        }
        return result.ToString();
    }
}
