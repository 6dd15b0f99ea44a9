using System;
using System.Threading;
using System.Threading.Tasks;

namespace Octopus.Core.Infrastructure.BackgroundServices;

/// <summary>
/// Work the server repeats in the background, waiting <see cref="NextPollInterval"/> between runs.
/// </summary>
public interface IPeriodicBackgroundService
{
    TimeSpan NextPollInterval { get; }
    Task DoWork(CancellationToken cancellationToken);
}
