using System.Threading.Tasks;

namespace Octopus.Core.Extensions;

public static class TaskExtensions
{
    /// <summary>Waits for the task and gives its result, for callers that cannot await.</summary>
    public static T AsSync<T>(this Task<T> task) => task.GetAwaiter().GetResult();

    public static void AsSync(this Task task) => task.GetAwaiter().GetResult();
}
