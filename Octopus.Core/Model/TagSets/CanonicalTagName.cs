namespace Octopus.Core.Model.TagSets;

/// <summary>The canonical name of a tag, "tag set/tag", as tag ids are formed.</summary>
public class CanonicalTagName(string tagSet, string tagName)
{
    public string TagSet { get; } = tagSet;
    public string TagName { get; } = tagName;
    public string FormattedName => $"{TagSet}/{TagName}";

    public static CanonicalTagName FromParts(string tagSet, string tagName) => new(tagSet, tagName);

    public static CanonicalTagName FromFormattedName(string formattedName)
    {
        var slash = formattedName.LastIndexOf('/');
        return slash < 0 ? new(string.Empty, formattedName) : new(formattedName[..slash], formattedName[(slash + 1)..]);
    }
}
