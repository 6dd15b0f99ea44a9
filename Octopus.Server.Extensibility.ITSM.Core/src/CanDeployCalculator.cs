/*
 * Decides whether a change-controlled execution should run, wait or terminate by combining the
 * change's approval state with where the injected clock's local time falls against the change's
 * planned window. Calculate first works out the schedule outcome through MapSchedule. It puts the
 * approval state and that outcome into the metadata of every result. It then applies its checks in
 * a fixed order, so earlier checks override later ones.
 */
using Octopus.Core.Model.ServerTaskApproval;
using Octopus.Server.Extensibility.ITSM.Core.Precondition;
using Octopus.Time;

namespace Octopus.Server.Extensibility.ITSM.Core
{
    public class CanDeployCalculator : ICanDeployCalculator
    {
        /// <summary>
        /// The only time source; MapSchedule compares its local time directly with the change's
        /// planned start and end.
        /// </summary>
        readonly IClock clock;

        public CanDeployCalculator(IClock clock)
        {
            this.clock = clock;
        }

        /// <summary>
        /// Rejected approval, or a window that has already ended, always terminates. Pending
        /// approval waits. Approved waits before the window and runs inside it. Any other
        /// approval state terminates.
        /// </summary>
        public CanDeployResult Calculate(Change change)
        {
            var approval = change.State;
            var schedule = MapSchedule(change);

            var metadata = new CanDeployResultMetadata(approval, schedule);
            // Rejected and PostSchedule are tested before the pending states, so a pending change
            // whose window has already ended terminates instead of waiting.
            if (approval == ChangeRequestApprovalState.Rejected)
                return new CanDeployResult(CanDeployResponseAction.Terminate, metadata );

            if (schedule == ChangeRequestScheduleOutcome.PostSchedule)
                return new CanDeployResult(CanDeployResponseAction.Terminate, metadata );

            if (approval is ChangeRequestApprovalState.AwaitingApproval or ChangeRequestApprovalState.Pending)
                return new CanDeployResult(CanDeployResponseAction.Wait, metadata);

            // Any approval state not matched above other than Approved keeps this Terminate
            // default, as does Approved with an outcome outside the two listed arms.
            var action = CanDeployResponseAction.Terminate;

            if (approval == ChangeRequestApprovalState.Approved)
                action = schedule switch
                {
                    ChangeRequestScheduleOutcome.PreSchedule => CanDeployResponseAction.Wait,
                    ChangeRequestScheduleOutcome.WithinSchedule => CanDeployResponseAction.Run,
                    _ => action
                };
            
            return new CanDeployResult(action, metadata);
        }

        ChangeRequestScheduleOutcome MapSchedule(Change change)
        {
            var (start, end) = (change.PlannedStart, change.PlannedEnd);
            var now = clock.GetLocalTime();

            // A missing start counts as already started and a missing end as never ending, and
            // both bounds are inclusive; with start 10:00 and end 11:00, a time of 11:00 is
            // WithinSchedule and 11:01 is PostSchedule.
            var isAfterStartTime = start.HasValue && now >= start || !start.HasValue;
            var isBeforeEndTime = end.HasValue && now <= end || !end.HasValue;
            
            // The start test wins, so any time before the planned start is PreSchedule whatever
            // the end says.
            return isAfterStartTime switch
            {
                false => ChangeRequestScheduleOutcome.PreSchedule,
                _ => isBeforeEndTime switch
                {
                    false => ChangeRequestScheduleOutcome.PostSchedule,
                    _ => ChangeRequestScheduleOutcome.WithinSchedule
                }
            };
        }
    }
}
