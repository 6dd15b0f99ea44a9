namespace Octopus.Core.Persistence.Slugs;

/// <summary>A document with a slug: the URL-safe form of its name, unique where it is kept.</summary>
public interface IHaveSlug
{
    string Slug { get; }
}
