/*
 * Queues a project import as a server task instead of importing inline. After checking the
 * password, it asks the task factory to build an import task and stores that task. It then records
 * an event describing the import source and returns the new task's id.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Octopus.Core.Features.Projects.MessageContracts;
using Octopus.Core.Model.Events;
using Octopus.Core.Model.Exceptions;
using Octopus.Core.Model.ServerTasks;
using Octopus.Core.Orchestration.ServerTasks;
using Octopus.Core.Persistence;
using Octopus.Core.Resources;
using Octopus.Data.Model;
using Octopus.Server.Extensibility.HostServices.Mapping;
using Octopus.Server.Extensibility.Mediator;
using Octopus.Server.MessageContracts.Features.ServerTasks;

namespace Octopus.ImportExport.Handlers
{
    public class ImportProjectCommandHandler : IHandleCommand<ImportProjectCommand, ImportProjectResponse>
    {
        readonly IServerTaskFactory serverTaskFactory;
        readonly IDocumentStore<ServerTask, string> taskDocumentStore;
        readonly IEventStore eventStore;

        public ImportProjectCommandHandler(IServerTaskFactory serverTaskFactory, IDocumentStore<ServerTask, string> taskDocumentStore, IEventStore eventStore)
        {
            this.serverTaskFactory = serverTaskFactory;
            this.taskDocumentStore = taskDocumentStore;
            this.eventStore = eventStore;
        }

        public async Task<ImportProjectResponse> Handle(ImportProjectCommand command, CancellationToken cancellationToken)
        {
            // The password?.Value check below treats a null converted password the same as a blank
            // one.
            var password = command.Password.ToSensitiveString();

            if (string.IsNullOrWhiteSpace(password?.Value))
                throw new DomainException("Please specify a valid password");

            var task = await serverTaskFactory.ImportProjects(command.SpaceId, command.ImportSource, password, cancellationToken);
            // The task is stored before the event is written. If storing the event fails, the task
            // is already queued.
            await taskDocumentStore.Add(task, cancellationToken);
            await AddEvent(command, cancellationToken);

            return new ImportProjectResponse(task.Id.ToServerTaskId());
        }

        async Task AddEvent(ImportProjectCommand command, CancellationToken cancellationToken)
        {
            var e = Core.Model.Events.Event.Build(EventCategory.General, command.SpaceId)
                .Append("Import queued, based on ");

            // Only the two known source kinds add a description. Any other source leaves the event
            // text ending at "based on ".
            if (command.ImportSource is ProjectImportFromSpaceSource from)
                e.Append($"an export from another space ({from.SpaceId})");
            else if (command.ImportSource is ProjectImportFromUploadSource)
                e.Append("an uploaded file");

            await eventStore.StoreAsync(e, cancellationToken);
        }
    }
}
