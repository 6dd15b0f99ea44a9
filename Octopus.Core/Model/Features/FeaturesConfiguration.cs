using Octopus.Data.Model;

namespace Octopus.Core.Model.Features;

/// <summary>Which optional features are switched on, one document with a fixed id.</summary>
public class FeaturesConfiguration : IId
{
    public const string SingletonId = "FeaturesConfiguration";

    public string Id { get; private set; } = SingletonId;
}
