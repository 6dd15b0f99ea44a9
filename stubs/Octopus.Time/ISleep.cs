// Stand-in for Octopus.Time (a library of the product's maker, not served): a pause that code
// can wait on, e.g. to slow down repeated failed sign-ins.
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Octopus.Time;

public interface ISleep
{
    Task For(TimeSpan duration, CancellationToken cancellationToken);
}
