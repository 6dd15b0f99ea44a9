using Octopus.Core.Model.Triggers;

namespace Octopus.Core.RelationalStorage.Converters;

/// <summary>Reads a stored TriggerAction as the concrete type its ActionType names.</summary>
public class TriggerActionConverter() : DiscriminatedTypeConverter<TriggerAction>("ActionType");
