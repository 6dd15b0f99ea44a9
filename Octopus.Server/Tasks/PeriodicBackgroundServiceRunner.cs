using Autofac;
using Octopus.Core.Infrastructure.BackgroundServices;
using Octopus.Diagnostics;

namespace Octopus.Server.Tasks;

/// <summary>
/// Runs each registered <see cref="IPeriodicBackgroundService"/> on its own interval, each run in a
/// lifetime scope of its own; a run that fails is logged and the next one still comes.
/// </summary>
public class PeriodicBackgroundServiceRunner(ILifetimeScope rootScope, ISystemLog systemLog) : BackgroundService
{
    protected override Task ExecuteAsync(CancellationToken stoppingToken)
    {
        using var scope = rootScope.BeginLifetimeScope();
        var count = scope.Resolve<IEnumerable<IPeriodicBackgroundService>>().Count();
        return Task.WhenAll(Enumerable.Range(0, count).Select(i => Run(i, stoppingToken)));
    }

    async Task Run(int index, CancellationToken stoppingToken)
    {
        while (!stoppingToken.IsCancellationRequested)
        {
            await using var scope = rootScope.BeginLifetimeScope();
            var service = scope.Resolve<IEnumerable<IPeriodicBackgroundService>>().ElementAt(index);
            await Task.Delay(service.NextPollInterval, stoppingToken);
            try
            {
                await service.DoWork(stoppingToken);
            }
            catch (Exception ex) when (!stoppingToken.IsCancellationRequested)
            {
                systemLog.Error(ex, $"The background service {service.GetType().Name} failed");
            }
        }
    }
}
