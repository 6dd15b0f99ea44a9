// Stand-in for Octopus.Time (a library of the product's maker, not served): the clock that the
// program registers, reading the time from NodaTime's clock.
using System;
using NodaTime;

namespace Octopus.Time;

public class Clock : IClock
{
    readonly NodaTime.IClock clock;

    public Clock() : this(SystemClock.Instance)
    {
    }

    public Clock(NodaTime.IClock clock)
    {
        this.clock = clock;
    }

    public DateTimeOffset GetUtcTime() => clock.GetCurrentInstant().ToDateTimeOffset();

    public DateTimeOffset GetLocalTime() => GetUtcTime().ToLocalTime();
}
