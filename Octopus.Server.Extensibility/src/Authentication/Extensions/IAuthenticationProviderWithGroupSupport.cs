namespace Octopus.Server.Extensibility.Authentication.Extensions
{
    /// <summary>
    /// A provider whose signed-in users bring their external groups (roles) with them.
    /// </summary>
    public interface IAuthenticationProviderWithGroupSupport : IAuthenticationProvider
    {
    }
}
