/*
 * Registers the Kubernetes cloud template handler and the deployment target type provider with
 * Autofac. Each is one shared instance per root lifetime scope, exposed through its interface.
 */
using Autofac;
using Octopus.Kubernetes.Provider;
using Octopus.Server.Extensibility.Sashimi.Server.Contracts.CloudTemplates;
using Module = Autofac.Module;

namespace Octopus.Kubernetes;

public class KubernetesModule : Module
{
    protected override void Load(ContainerBuilder builder)
    {
        base.Load(builder);

        builder.RegisterType<KubernetesCloudTemplateHandler>()
               .As<ICloudTemplateHandler>()
               .InstancePerRootLifetimeScope();

        builder.RegisterType<KubernetesDeploymentTargetTypeProvider>()
               .As<Octopus.Server.Extensibility.Sashimi.Server.Contracts.Endpoints.IDeploymentTargetTypeProvider>()
               .InstancePerRootLifetimeScope();
    }
}
