using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;

namespace Octopus.Tests;

/// <summary>
/// The program's start, run in process: one instance shared by the test classes that need it.
/// </summary>
public class ServerFactory : WebApplicationFactory<Program>
{
    /// <summary>
    /// The task queue's passes, and the bus's messages, are run by the tests that need them, not on a timer.
    /// </summary>
    protected override void ConfigureWebHost(IWebHostBuilder builder)
        => builder.UseSetting("Octopus:ServerTaskQueue:IntervalSeconds", "86400").UseSetting("Octopus:ServiceBus:IntervalMilliseconds", "86400000");
}

[CollectionDefinition(Name)]
public class ServerCollection : ICollectionFixture<ServerFactory>
{
    public const string Name = "Server";
}
