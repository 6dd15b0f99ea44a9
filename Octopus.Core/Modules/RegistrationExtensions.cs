using Autofac.Builder;

namespace Octopus.Core.Modules
{
    public static class RegistrationExtensions
    {
        /// <summary>
        /// One instance per lifetime scope, for services that hold state for one unit of work
        /// (such as a precondition caching what it resolved for the task in hand).
        /// </summary>
        public static IRegistrationBuilder<TLimit, TActivatorData, TStyle> InstancePerLifetimeScopeOnly<TLimit, TActivatorData, TStyle>(
            this IRegistrationBuilder<TLimit, TActivatorData, TStyle> registration)
            => registration.InstancePerLifetimeScope();
    }
}
