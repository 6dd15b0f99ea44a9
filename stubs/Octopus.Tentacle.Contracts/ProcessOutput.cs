// Stand-in for the maker's Octopus.Tentacle.Contracts library (not served).
using System;

namespace Octopus.Tentacle.Contracts;

/// <summary>One line that a script wrote, with when it was written.</summary>
public class ProcessOutput
{
    public ProcessOutput(DateTimeOffset occurred, string text)
    {
        Occurred = occurred;
        Text = text;
    }

    public DateTimeOffset Occurred { get; }

    public string Text { get; }
}
