/*
 * The answers BeforeAttempt gives ahead of a sign-in: go on, slow down, or refuse.
 */
namespace Octopus.Server.Extensibility.Authentication.HostServices
{
    public enum InvalidLoginAction
    {
        Continue,
        Slow,
        Ban
    }
}
