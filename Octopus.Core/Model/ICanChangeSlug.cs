namespace Octopus.Core.Model;

/// <summary>A document whose slug (its name in URLs) can be changed, as an import does to keep slugs unique.</summary>
public interface ICanChangeSlug
{
    string Slug { get; }
    void ChangeSlug(string slug);
}
