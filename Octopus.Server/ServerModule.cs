using Autofac;

namespace Octopus.Server;

/// <summary>
/// The start's registrations: the core services, then each part's module and extensions.
/// </summary>
class ServerModule : Module
{
    protected override void Load(ContainerBuilder builder)
    {
    }
}
