// Stand-in for Octopus.Time (a library of the product's maker, not served): the pause that the
// program registers.
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Octopus.Time;

public class Sleep : ISleep
{
    public Task For(TimeSpan duration, CancellationToken cancellationToken) => Task.Delay(duration, cancellationToken);
}
