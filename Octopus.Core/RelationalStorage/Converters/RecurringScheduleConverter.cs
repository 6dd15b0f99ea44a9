using Octopus.Core.Model.Triggers;

namespace Octopus.Core.RelationalStorage.Converters;

/// <summary>Reads a stored RecurringSchedule as the concrete type its ScheduleType names.</summary>
public class RecurringScheduleConverter() : DiscriminatedTypeConverter<RecurringSchedule>("ScheduleType");
