namespace Octopus.Core.Security.Permissions;

/// <summary>Checks that the current principal may view what a request names.</summary>
public interface IAccessChecker<in TRequest>
{
    /// <summary>Throws <see cref="Octopus.Core.Model.Exceptions.DomainException"/> when it may not.</summary>
    void AssertCanView(TRequest request);
}
