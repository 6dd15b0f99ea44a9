/*
 * Maps a stored server task to the resource returned to callers.
 */
using System.Linq;
using Octopus.Core.Model.ServerTasks;
using Octopus.Server.MessageContracts.Features.ServerTasks;

namespace Octopus.Core.Features.ServerTasks;

public static class ServerTaskResourceExtensionMethods
{
    /// <summary>
    /// State becomes its enum name, and each argument becomes an entry holding its JSON value's
    /// string, so nested objects arrive as JSON text.
    /// </summary>
    public static ServerTaskResource ToResource(this ServerTask task) => new()
    {
        Id = task.Id.ToServerTaskId(),
        SpaceId = task.SpaceId,
        Name = task.Name,
        Description = task.Description,
        State = task.State.ToString(),
        ErrorMessage = task.ErrorMessage,
        Arguments = task.Arguments.Properties().ToDictionary(p => p.Name, p => (object)p.Value.ToString())
    };
}
