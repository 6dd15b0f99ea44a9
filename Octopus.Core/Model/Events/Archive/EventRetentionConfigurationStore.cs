namespace Octopus.Core.Model.Events.Archive;

/// <summary>The store of how long events are kept, one document with a fixed id.</summary>
public static class EventRetentionConfigurationStore
{
    public const string SingletonId = "eventretention";
}
