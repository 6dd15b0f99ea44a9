using Autofac.Builder;
using Autofac.Core.Lifetime;

namespace Autofac
{
    /// <summary>
    /// A root lifetime scope is the container itself, or a scope begun with BeginRootLifetimeScope:
    /// a registration made InstancePerRootLifetimeScope has one instance in the nearest one.
    /// </summary>
    public static class RootLifetimeScopeExtensions
    {
        public static IRegistrationBuilder<TLimit, TActivatorData, TStyle> InstancePerRootLifetimeScope<TLimit, TActivatorData, TStyle>(
            this IRegistrationBuilder<TLimit, TActivatorData, TStyle> registration)
            => registration.InstancePerMatchingLifetimeScope(LifetimeScope.RootTag);

        public static ILifetimeScope BeginRootLifetimeScope(this ILifetimeScope scope)
            => scope.BeginLifetimeScope(LifetimeScope.RootTag);
    }
}
