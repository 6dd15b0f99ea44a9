using Microsoft.AspNetCore.Mvc.Testing;

namespace Octopus.Tests;

/// <summary>
/// The program's start, run in process: one instance shared by the test classes that need it.
/// </summary>
public class ServerFactory : WebApplicationFactory<Program>
{
}

[CollectionDefinition(Name)]
public class ServerCollection : ICollectionFixture<ServerFactory>
{
    public const string Name = "Server";
}
