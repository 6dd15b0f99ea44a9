namespace Octopus.Core.Model.Events
{
    /// <summary>
    /// The kind of an audit event.
    /// </summary>
    public enum EventCategory
    {
        ChangePreconditionCreatedOk,
        Completed,
        General,
        Importing,
        MachineCreated,
        MachineDeleted,
        MachineModified,
        ProjectExported,
        ProjectImported
    }
}
