// Stand-in for Octopus.Data (a library of the product's maker, not served): Guids that sort in the order they were made (time-ordered version 7 Guids).
using System;

namespace Octopus.Data.Model;

public static class SequentialGuidValueGenerator
{
    public static Guid Single() => Guid.CreateVersion7();

    public static string SingleString() => Single().ToString();
}
