namespace Octopus.Server.Extensibility.Authentication.Resources
{
    /// <summary>
    /// A user as the server knows it; a new user from an identity provider carries no Id yet.
    /// </summary>
    public class UserResource
    {
        public string? Id { get; set; }
        public string Username { get; set; } = string.Empty;
        public string? DisplayName { get; set; }
        public string? EmailAddress { get; set; }
        public bool IsActive { get; set; } = true;
    }
}
