using Autofac;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using Octopus.Server.ServiceBus;
using Octopus.Server.Tasks;

namespace Octopus.Tests;

/// <summary>
/// The program's start, run in process: one instance shared by the test classes that need it.
/// </summary>
public class ServerFactory : WebApplicationFactory<Program>
{
    /// <summary>The home folder (uploads, artifacts), the start's content root: a temporary folder, not the source tree.</summary>
    public string HomeDirectory { get; } = Directory.CreateTempSubdirectory("octopus-home-").FullName;

    /// <summary>
    /// The task queue's passes, and the bus's messages, are run by the tests that need them, not on a timer.
    /// Users-1 is the server's administrator.
    /// </summary>
    protected override void ConfigureWebHost(IWebHostBuilder builder)
        => builder.UseSetting("Octopus:ServerTaskQueue:IntervalSeconds", "86400").UseSetting("Octopus:ServiceBus:IntervalMilliseconds", "86400000")
            .UseSetting("Octopus:Authentication:Administrators", "Users-1")
            .UseContentRoot(HomeDirectory);

    /// <summary>
    /// A scope with a task queue and a bus of its own, so the events that its queue passes publish
    /// stay on its bus, for the test that ran them.
    /// </summary>
    public ILifetimeScope BeginScopeWithOwnTaskQueue(Action<ContainerBuilder>? configure = null)
        => Services.GetRequiredService<ILifetimeScope>().BeginLifetimeScope(builder =>
        {
            builder.RegisterType<InProcessServiceBus>().AsSelf().SingleInstance();
            builder.RegisterType<ServerTaskQueue>().AsSelf().SingleInstance();
            configure?.Invoke(builder);
        });

    public override async ValueTask DisposeAsync()
    {
        await base.DisposeAsync();
        Directory.Delete(HomeDirectory, true);
    }
}

[CollectionDefinition(Name)]
public class ServerCollection : ICollectionFixture<ServerFactory>
{
    public const string Name = "Server";
}
