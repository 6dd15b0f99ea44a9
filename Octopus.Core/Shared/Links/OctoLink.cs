namespace Octopus.Shared.Links;

/// <summary>Links to the help pages, by their short names.</summary>
public static class OctoLink
{
    public static string Create(string name) => "https://docs.example/" + name;
}
