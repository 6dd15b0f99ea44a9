using Octopus.Core.Model.Exceptions;

namespace Octopus.Core.Security.Permissions;

/// <summary>Checks that the current principal may view what a request names.</summary>
public interface IAccessChecker<in TRequest>
{
    /// <summary>Throws <see cref="Octopus.Core.Model.Exceptions.DomainException"/> when it may not.</summary>
    void AssertCanView(TRequest request);

    /// <summary>The same check, answered instead of thrown.</summary>
    AccessCheckResult CanView(TRequest request)
    {
        try
        {
            AssertCanView(request);
            return AccessCheckResult.Allowed;
        }
        catch (DomainException e)
        {
            return new AccessCheckResult(false, e.Message);
        }
    }
}
