namespace Octopus.Shared.Util;

public static class PluralExtensions
{
    /// <summary>The English plural of a noun (or of a phrase's last word) when count is not one.</summary>
    public static string Plural(this string noun, int count)
    {
        if (count == 1 || noun.Length == 0)
            return noun;
        if (noun.EndsWith("s") || noun.EndsWith("x") || noun.EndsWith("ch") || noun.EndsWith("sh"))
            return noun + "es";
        if (noun.EndsWith("y") && noun.Length > 1 && !"aeiou".Contains(noun[^2]))
            return noun[..^1] + "ies";
        return noun + "s";
    }
}
