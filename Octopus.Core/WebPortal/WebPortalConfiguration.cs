using Octopus.Data.Model;

namespace Octopus.Core.WebPortal;

/// <summary>The web portal's settings, one document with a fixed id.</summary>
public class WebPortalConfiguration : IId
{
    public const string SingletonId = "WebPortal";

    public string Id { get; private set; } = SingletonId;
}
