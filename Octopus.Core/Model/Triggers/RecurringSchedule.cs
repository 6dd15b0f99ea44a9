namespace Octopus.Core.Model.Triggers;

/// <summary>The base of the stored RecurringSchedule kinds, told apart by their ScheduleType.</summary>
public abstract class RecurringSchedule
{
}
