namespace Octopus.Server.Extensibility.Authentication.HostServices
{
    /// <summary>
    /// Counts failed sign-ins by user name and host, to slow down or refuse repeated tries.
    /// </summary>
    public interface IInvalidLoginTracker
    {
        InvalidLoginAction BeforeAttempt(string username, string host);
        void RecordFailure(string username, string host);
        void RecordSuccess(string username, string host);
    }
}
