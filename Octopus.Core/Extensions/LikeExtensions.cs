using System.Text;
using System.Text.RegularExpressions;
using Microsoft.EntityFrameworkCore;

namespace Octopus.Core.Extensions;

/// <summary>
/// SQL's LIKE for queries over documents kept in memory (EF Core's own runs only inside a database
/// query): % any run, _ one character, [x] the character x; case ignored, as SQL Server's collation.
/// </summary>
public static class LikeExtensions
{
    public static bool Like(this DbFunctions _, string? matchExpression, string pattern)
    {
        if (matchExpression == null)
            return false;
        var regex = new StringBuilder("^");
        for (var i = 0; i < pattern.Length; i++)
        {
            var c = pattern[i];
            if (c == '%')
                regex.Append(".*");
            else if (c == '_')
                regex.Append('.');
            else if (c == '[' && i + 2 < pattern.Length && pattern[i + 2] == ']')
            {
                regex.Append(Regex.Escape(pattern[i + 1].ToString()));
                i += 2;
            }
            else
                regex.Append(Regex.Escape(c.ToString()));
        }
        return Regex.IsMatch(matchExpression, regex.Append('$').ToString(), RegexOptions.IgnoreCase | RegexOptions.Singleline);
    }
}
