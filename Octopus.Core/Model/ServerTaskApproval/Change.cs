using System;

namespace Octopus.Core.Model.ServerTaskApproval
{
    /// <summary>
    /// A change request as an ITSM provider reports it: its number, approval state and planned
    /// window.
    /// </summary>
    public class Change
    {
        public Change(string id, string number, string description, ChangeRequestApprovalState state, bool active, Uri? self = null)
        {
            Id = id;
            Number = number;
            Description = description;
            State = state;
            Active = active;
            Self = self;
        }

        public string Id { get; }
        public string Number { get; }
        public string Description { get; }
        public ChangeRequestApprovalState State { get; }
        public bool Active { get; }
        public Uri? Self { get; }
        public DateTimeOffset? PlannedStart { get; set; }
        public DateTimeOffset? PlannedEnd { get; set; }
        public string? Type { get; set; }
    }
}
