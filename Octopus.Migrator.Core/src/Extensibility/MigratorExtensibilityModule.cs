/*
 * Registers MigratorKubernetesApiService with Autofac as the IKubernetesApiService, with one
 * shared instance per root lifetime scope.
 */
using Autofac;
using Octopus.Kubernetes;

namespace Octopus.Migrator.Core.Extensibility
{
    public class MigratorExtensibilityModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<MigratorKubernetesApiService>()
                .As<IKubernetesApiService>()
                .InstancePerRootLifetimeScope();
        }
    }
}
