/*
 * Asks the server's mediator to run a command type declared only in this test and checks that the
 * InvalidOperationException it throws names that type.
 */
using Microsoft.Extensions.DependencyInjection;
using Octopus.Server.Extensibility.Mediator;
using Octopus.Server.MessageContracts;

namespace Octopus.Tests;

[Collection(ServerCollection.Name)]
public class CoreMediatorTests(ServerFactory server)
{
    [Fact]
    public async Task ACommandWithNoHandlerFailsNamingTheCommand()
    {
        var mediator = server.Services.GetRequiredService<IMediator>();

        var error = await Assert.ThrowsAsync<InvalidOperationException>(() => mediator.Do(new UnhandledCommand(), CancellationToken.None));

        Assert.Contains(nameof(UnhandledCommand), error.Message);
    }

    public class UnhandledCommand : ICommand<UnhandledCommand, string>;
}
