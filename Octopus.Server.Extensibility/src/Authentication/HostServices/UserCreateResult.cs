/*
 * Reports the outcome of finding or creating a user; the private constructor leaves Success and
 * Failure as the only ways to build one, and Succeeded is defined as User being non-null, so a
 * failure carries only its reason.
 */
using Octopus.Server.Extensibility.Authentication.Resources;

namespace Octopus.Server.Extensibility.Authentication.HostServices
{
    public class UserCreateResult
    {
        UserCreateResult(UserResource? user, string? failureReason)
        {
            User = user;
            FailureReason = failureReason;
        }

        public UserResource? User { get; }
        public string? FailureReason { get; }
        public bool Succeeded => User != null;

        public static UserCreateResult Success(UserResource user) => new(user, null);
        public static UserCreateResult Failure(string reason) => new(null, reason);
    }
}
