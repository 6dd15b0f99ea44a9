/*
 * Registers the script provider, export set upgrader and validator, each created anew per
 * resolution under Autofac's default lifetime.
 */
using Autofac;

namespace Octopus.Upgraders;

public class UpgradersModule : Module
{
    protected override void Load(ContainerBuilder builder)
    {
        builder.RegisterType<UpgradeScriptProvider>().As<IUpgradeScriptProvider>();
        builder.RegisterType<ExportSetUpgrader>().AsSelf();
        builder.RegisterType<SchemaVersionsValidator>().AsSelf();
    }
}
