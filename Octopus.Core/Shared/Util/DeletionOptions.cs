namespace Octopus.Shared.Util;

/// <summary>How often a deletion is tried, and whether a last failure is thrown.</summary>
public class DeletionOptions
{
    DeletionOptions(int retryAttempts, bool throwOnFailure)
    {
        RetryAttempts = retryAttempts;
        ThrowOnFailure = throwOnFailure;
    }

    public int RetryAttempts { get; }
    public bool ThrowOnFailure { get; }

    public static DeletionOptions TryThreeTimes { get; } = new(3, true);
    public static DeletionOptions TryThreeTimesIgnoreFailure { get; } = new(3, false);
}
