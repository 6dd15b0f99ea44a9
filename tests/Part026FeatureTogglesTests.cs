/*
 * Checks how EnvironmentVariables reads a process environment variable: blank as unset, parsed
 * bool and TimeSpan values, and a FormatException for text that cannot parse.
 */
using Octopus.FeatureToggles;

namespace Octopus.Tests;

public class Part026FeatureTogglesTests
{
    [Fact]
    public void EnvironmentVariablesTreatBlankAsAbsentAndThrowOnMalformedValues()
    {
        // The key is unique to this test and the finally block clears it, since environment
        // variables are process-wide and seen by other tests.
        const string key = "OCTOPUS_TESTS_PART026_VALUE";
        try
        {
            Environment.SetEnvironmentVariable(key, "  ");
            Assert.Equal(7, EnvironmentVariables.TryGetOrDefault(key, 7));
            Assert.False(EnvironmentVariables.TryGet<bool>(key, out _));

            Environment.SetEnvironmentVariable(key, "true");
            Assert.True(EnvironmentVariables.TryGet<bool>(key));

            Environment.SetEnvironmentVariable(key, "00:05:00");
            Assert.Equal(TimeSpan.FromMinutes(5), EnvironmentVariables.TryGetTimeSpanOrDefault(key, TimeSpan.Zero));

            Environment.SetEnvironmentVariable(key, "not a number");
            Assert.Throws<FormatException>(() => EnvironmentVariables.TryGetOrDefault(key, 7));
        }
        finally
        {
            Environment.SetEnvironmentVariable(key, null);
        }
    }
}
