namespace Octopus.Server.Extensibility.ServiceNowIntegration.Metadata
{
    /// <summary>
    /// Possible state transition targets: none, review or closed.
    /// </summary>
    public enum StateTransitionTarget
    {
        None,
        Review,
        Closed
    }
}
