using Octopus.Core.Model.Triggers;

namespace Octopus.Core.RelationalStorage.Converters;

/// <summary>Reads a stored TriggerFilter as the concrete type its FilterType names.</summary>
public class TriggerFilterConverter() : DiscriminatedTypeConverter<TriggerFilter>("FilterType");
