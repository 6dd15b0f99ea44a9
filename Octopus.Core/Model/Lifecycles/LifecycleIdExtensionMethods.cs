/*
 * Converts nullable strings to LifecycleIds, passing null through unchanged.
 */
namespace Octopus.Core.Model.Lifecycles;

public static class LifecycleIdExtensionMethods
{
    public static LifecycleId? ToLifecycleId(this string? value) => value == null ? null : new LifecycleId(value);
}
