/*
 * Holds the only services an upgrade script may take in its constructor and registers them into
 * each throwaway container that UpgradeScriptProvider builds to create a script. The constructor
 * rejects null for any of the five, so a missing service fails at setup rather than when a script
 * is resolved. A script that asks for anything else fails to resolve.
 */
using System;
using Autofac;
using Octopus.Shared.Configuration;
using Octopus.Shared.Util;
using Serilog;

namespace Octopus.Upgraders;

public class DatabaseUpgradeScriptDependencies
{
    readonly IHomeConfiguration homeConfiguration;
    readonly IOctopusFileSystem octopusFileSystem;
    readonly IUpgradeScriptEncryption upgradeScriptEncryption;
    readonly IUpgradeScriptCertificateParser upgradeScriptCertificateParser;
    readonly ILogger logger;

    public DatabaseUpgradeScriptDependencies(
        IHomeConfiguration homeConfiguration,
        IOctopusFileSystem octopusFileSystem,
        IUpgradeScriptEncryption upgradeScriptEncryption,
        IUpgradeScriptCertificateParser upgradeScriptCertificateParser,
        ILogger logger)
    {
        this.homeConfiguration = homeConfiguration ?? throw new ArgumentNullException(nameof(homeConfiguration));
        this.octopusFileSystem = octopusFileSystem ?? throw new ArgumentNullException(nameof(octopusFileSystem));
        this.upgradeScriptEncryption = upgradeScriptEncryption ?? throw new ArgumentNullException(nameof(upgradeScriptEncryption));
        this.upgradeScriptCertificateParser = upgradeScriptCertificateParser ?? throw new ArgumentNullException(nameof(upgradeScriptCertificateParser));
        this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    public void AddToContainer(ContainerBuilder upgradeScriptContainerBuilder)
    {
        // ExternallyOwned stops Autofac from disposing these shared instances when a per-script
        // container is disposed, which happens after each script is created. Each lambda returns
        // the same object every time, so all scripts share one of each.
        upgradeScriptContainerBuilder.Register(_ => octopusFileSystem).As<IOctopusFileSystem>().ExternallyOwned().InstancePerRootLifetimeScope();
        upgradeScriptContainerBuilder.Register(_ => homeConfiguration).As<IHomeConfiguration>().ExternallyOwned().InstancePerRootLifetimeScope();
        upgradeScriptContainerBuilder.Register(_ => upgradeScriptEncryption).As<IUpgradeScriptEncryption>().ExternallyOwned().InstancePerRootLifetimeScope();
        upgradeScriptContainerBuilder.Register(_ => upgradeScriptCertificateParser).As<IUpgradeScriptCertificateParser>().ExternallyOwned().InstancePerRootLifetimeScope();
        upgradeScriptContainerBuilder.Register(_ => logger).As<ILogger>().ExternallyOwned().InstancePerRootLifetimeScope();
    }
}
