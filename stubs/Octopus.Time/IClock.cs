// Stand-in for Octopus.Time (a library of the product's maker, not served): the clock that the
// parts ask for the current time.
using System;

namespace Octopus.Time;

public interface IClock
{
    DateTimeOffset GetUtcTime();
    DateTimeOffset GetLocalTime();
}
