/*
 * Both methods go through Create, which allocates a task id from the task store, stamps the
 * current UTC time and normal weight, and returns an unsaved ServerTask. ExportProjects writes the
 * project ids and the password under separate argument keys, while ImportProjects serializes an
 * ImportTaskArguments object and merges its properties into the arguments.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Octopus.Core.Features.ServerTasks.TaskArguments;
using Octopus.Core.Model.Projects;
using Octopus.Core.Model.ServerTasks;
using Octopus.Core.Persistence;
using Octopus.Core.Resources;
using Octopus.Data.Model;
using Octopus.Server.MessageContracts.Features.ServerTasks;
using Octopus.Server.MessageContracts.Features.Spaces;
using Octopus.Time;
using Octopus.TinyTypes.Json;

namespace Octopus.Core.Orchestration.ServerTasks;

/// <summary>
/// The export and import tasks. Their arguments are written with <see cref="ArgumentsSerializer"/>,
/// which the task runner reads them back with.
/// </summary>
public class ServerTaskFactory(IDocumentStore<ServerTask, string> tasks, IClock clock) : IServerTaskFactory
{
    public const string ExportProjectsTaskName = "ExportProjects";
    public const string ImportProjectsTaskName = "ImportProjects";

    /// <summary>
    /// TypeNameHandling.Auto writes type names where the declared type differs from the runtime
    /// type, so the arguments must be read back with this same serializer configuration.
    /// </summary>
    public static readonly JsonSerializer ArgumentsSerializer = JsonSerializer.Create(new JsonSerializerSettings
    {
        TypeNameHandling = TypeNameHandling.Auto,
        Converters = { new TinyTypeJsonConverter() }
    });

    public async Task<ServerTask> ExportProjects(SpaceId spaceId, Project[] projects, SensitiveString password, CancellationToken cancellationToken)
    {
        // Project names are joined by a comma and a space, so projects A and B give "Export
        // projects A, B".
        var task = await Create(spaceId, ExportProjectsTaskName, "Export projects " + string.Join(", ", projects.Select(p => p.Name)), cancellationToken);
        task.Arguments["ProjectIds"] = new JArray(projects.Select(p => p.Id).ToArray<object>());
        // The password is serialized with ArgumentsSerializer so that it is written with the same
        // settings the reader uses.
        task.Arguments["Password"] = JToken.FromObject(password, ArgumentsSerializer);
        return task;
    }

    public async Task<ServerTask> ImportProjects(SpaceId spaceId, ProjectImportSource importSource, SensitiveString password, CancellationToken cancellationToken)
    {
        var task = await Create(spaceId, ImportProjectsTaskName, "Import projects", cancellationToken);
        var arguments = JObject.FromObject(new ImportTaskArguments { SpaceId = spaceId, ImportSource = importSource, Password = password }, ArgumentsSerializer);
        // Merge adds each property of the serialized arguments onto the task's own argument
        // object.
        task.Arguments.Merge(arguments);
        return task;
    }

    async Task<ServerTask> Create(SpaceId spaceId, string name, string description, CancellationToken cancellationToken)
        => new(spaceId, (await tasks.AllocateId(cancellationToken)).ToServerTaskId()!, name, description, clock.GetUtcTime(), TaskWeights.Normal);
}
