namespace Octopus.Shared.Util;

public static class StringExtensionMethods
{
    /// <summary>The text cut to at most the given length, its end marked "..." when cut (none stays none, as an unnamed document's name).</summary>
    public static string? LimitWithEllipses(this string? text, int length)
        => text == null || text.Length <= length ? text : length <= 3 ? text[..length] : text[..(length - 3)] + "...";
}
