/*
 * Places the current time before, within or after a change's schedule.
 */
namespace Octopus.Server.Extensibility.ITSM.Core.Precondition;

public enum ChangeRequestScheduleOutcome
{
    PreSchedule,
    WithinSchedule,
    PostSchedule
}
