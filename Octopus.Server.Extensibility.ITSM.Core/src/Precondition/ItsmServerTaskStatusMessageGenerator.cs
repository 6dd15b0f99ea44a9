/*
 * Builds the category, title and text shown for an approval check result, either as plain text or
 * with Markdown links. Generate dispatches on the result's Action to one builder per action. Each
 * builder looks at the pair of approval state and schedule outcome, and the terminate and wait
 * builders first handle a missing Metadata. Pairs without a matching message throw
 * ArgumentOutOfRangeException. The change number is rendered by DisplayChangeNumber, the only
 * place where the two output forms differ.
 */
using System;
using Octopus.Core.Model.ServerTasks;
using Octopus.Core.Model.ServerTaskApproval;

namespace Octopus.Server.Extensibility.ITSM.Core.Precondition
{
    public class ItsmServerTaskStatusMessageGenerator : IServerTaskStatusMessageGenerator
    {
        public ServerTaskStatusMessage Generate(ApprovalCheckResult approvalCheckResult)
        {
            // Plain-text form: change numbers are quoted, e.g. 'CR1'.
            return Generate(approvalCheckResult, false);
        }

        public ServerTaskStatusMessage GenerateMarkdown(ApprovalCheckResult approvalCheckResult)
        {
            // Markdown form: change numbers become links. Titles and sentences are the same as in
            // the plain form.
            return Generate(approvalCheckResult, true);
        }
        
        private ServerTaskStatusMessage Generate(ApprovalCheckResult approvalCheckResult, bool useMarkdown)
        {
            switch (approvalCheckResult.Action)
            {
                case CanDeployResponseAction.Terminate:
                    return GenerateTerminateMessage(approvalCheckResult, useMarkdown);
                case CanDeployResponseAction.Wait:
                    return GenerateWaitMessage(approvalCheckResult, useMarkdown);
                case CanDeployResponseAction.Run:
                    return GenerateRunMessage(approvalCheckResult, useMarkdown);
                default:
                    // An Action outside Terminate, Wait and Run throws here. Check's catch turns
                    // that into a Fail result.
                    throw new ArgumentOutOfRangeException();
            }
        }

        private ServerTaskStatusMessage GenerateTerminateMessage(ApprovalCheckResult approvalCheckResult, bool useMarkdown)
        {
            // The category is set first, so both the missing-metadata text and every matched
            // message carry Terminate.
            var message = new ServerTaskStatusMessage
            {
                Category = ServerTaskMessageCategory.Terminate
            };
            
            // Null Metadata means no change request was found, so the message names no change
            // number.
            if (approvalCheckResult.Metadata == null)
            {
                message.Title = "Change request not found";
                message.Message = "No change request could be found to authorise this task";
                return message;
            }

            var approvalState = approvalCheckResult.Metadata.Approval;
            var scheduleOutcome = approvalCheckResult.Metadata.ScheduleOutcome;
            // One title shared by all four terminate messages below.
            message.Title = "Change request prevented execution";


            // Only a change awaiting approval or approved after the window, and a rejected or
            // closed change with any schedule, have terminate text. Every other state and outcome
            // pair throws.
            switch (approvalState)
            {
                // The `when` guards mean an awaiting change with PreSchedule or WithinSchedule
                // falls through to the throw below.
                case ChangeRequestApprovalState.AwaitingApproval or ChangeRequestApprovalState.Pending when scheduleOutcome ==
                                                                 ChangeRequestScheduleOutcome.PostSchedule:
                    message.Message =
                        $"Change request {DisplayChangeNumber(approvalCheckResult.Change, useMarkdown)} is not approved and is after its planned time window";
                    return message;
                case ChangeRequestApprovalState.Approved when scheduleOutcome ==
                                                              ChangeRequestScheduleOutcome.PostSchedule:
                    message.Message =
                        $"Change request {DisplayChangeNumber(approvalCheckResult.Change, useMarkdown)} is after its planned time window";
                    return message;
                // Rejected terminates whatever the schedule outcome is.
                case ChangeRequestApprovalState.Rejected:
                    message.Message =
                        $"Change request {DisplayChangeNumber(approvalCheckResult.Change, useMarkdown)} is rejected";
                    return message;
                // Closed also terminates regardless of schedule.
                case ChangeRequestApprovalState.Closed:
                    message.Message =
                        $"Change request {DisplayChangeNumber(approvalCheckResult.Change, useMarkdown)} has progressed beyond its implementation state";
                    return message;
            }
            throw new ArgumentOutOfRangeException();
        }
        
        private ServerTaskStatusMessage GenerateWaitMessage(ApprovalCheckResult approvalCheckResult, bool useMarkdown)
        {
            var message = new ServerTaskStatusMessage();
            message.Category = ServerTaskMessageCategory.Wait;

            // Without metadata the task waits for a change request to be created, not rejected.
            if (approvalCheckResult.Metadata == null)
            {
                message.Title = "Change request required";
                message.Message = "Waiting on a change request to be created and approved";
                return message;
            }

            var approvalState = approvalCheckResult.Metadata.Approval;
            var scheduleOutcome = approvalCheckResult.Metadata.ScheduleOutcome;

            // One title shared by every wait message below.
            message.Title = "Awaiting change request";


            // Wait text exists only for a change awaiting approval before or within the window and
            // an approved one before the window. Every other pair throws.
            switch (approvalState)
            {
                // For example, Pending with PreSchedule and change CR1 in plain form gives "Change
                // request 'CR1' is awaiting approval and its planned time window".
                case ChangeRequestApprovalState.AwaitingApproval or ChangeRequestApprovalState.Pending when scheduleOutcome ==
                                                             ChangeRequestScheduleOutcome.PreSchedule:
                    message.Message = $"Change request {DisplayChangeNumber(approvalCheckResult.Change, useMarkdown)} is awaiting approval and its planned time window";
                    return message;
                case ChangeRequestApprovalState.AwaitingApproval or ChangeRequestApprovalState.Pending when scheduleOutcome ==
                                                             ChangeRequestScheduleOutcome.WithinSchedule:
                    message.Message = $"Change request {DisplayChangeNumber(approvalCheckResult.Change, useMarkdown)} is awaiting approval";
                    return message;
                // Approved but early still waits. Only WithinSchedule permits running.
                case ChangeRequestApprovalState.Approved when scheduleOutcome ==
                                                              ChangeRequestScheduleOutcome.PreSchedule:
                    message.Message =
                        $"Change request {DisplayChangeNumber(approvalCheckResult.Change, useMarkdown)} is awaiting its planned time window";
                    return message;
            }
            throw new ArgumentOutOfRangeException();
        }

        /// <summary>
        /// The only runnable pair is Approved with WithinSchedule. Any other pair throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        private ServerTaskStatusMessage GenerateRunMessage(ApprovalCheckResult approvalCheckResult, bool useMarkDown)
        {

            var message = new ServerTaskStatusMessage()
            {
                Category = ServerTaskMessageCategory.Run,
                Title = "Change request allows execution"
            };

            var approvalState = approvalCheckResult.Metadata!.Approval;
            var scheduleOutcome = approvalCheckResult.Metadata.ScheduleOutcome;

            if (approvalState == ChangeRequestApprovalState.Approved &&
                scheduleOutcome == ChangeRequestScheduleOutcome.WithinSchedule)
            {
                message.Message = $"Change request {DisplayChangeNumber(approvalCheckResult.Change, useMarkDown)} has authorised this task to proceed";
            }
            else
            {
                throw new ArgumentOutOfRangeException();
            }

            return message;
        }

        /// <summary>
        /// With a null Self link, Markdown yields "[CR1]()", because the null-conditional result
        /// interpolates as empty text.
        /// </summary>
        private string DisplayChangeNumber(Change? change, bool useMarkdown)
        {
            // Markdown gives a link such as "[CR123](url)" or 'UNKNOWN' when the change is null.
            // Plain text gives "'CR123'" or 'UNKNOWN' when the change is null.
            return useMarkdown ? change != null ? $"[{change.Number}]({change.Self?.ToString()})" : "'UNKNOWN'" : change != null ? $"'{change.Number}'" : "'UNKNOWN'";
        }
    }
}
