/*
 * Validates a request to export projects, loads the named projects, creates a server task that
 * performs the export, saves that task and records an audit event. Handle runs its checks first,
 * so nothing is stored when the id list is empty, the password is empty or weak, or no id matches
 * a project. The space of the first loaded project is used for both the task and the audit event.
 * The response returns the ids of the projects actually found, which can be fewer than requested,
 * together with the new task's id.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Octopus.Server.MessageContracts.Features.Projects;
using Octopus.CoreUtilities.Extensions;
using Octopus.Core.Model.Events;
using Octopus.Core.Model.Exceptions;
using Octopus.Core.Model.Projects;
using Octopus.Core.Orchestration.ServerTasks;
using Octopus.Core.Persistence;
using Octopus.Core.Resources.Validation;
using Octopus.Data.Model;
using Octopus.Server.Extensibility.HostServices.Infrastructure;
using Octopus.Server.Extensibility.Mediator;
using Octopus.Server.MessageContracts.Features.Spaces;

namespace Octopus.ImportExport.Handlers
{
    class ExportProjectCommandHandler : IHandleCommand<ExportProjectCommand, ExportProjectResponse>
    {
        readonly IServerTaskFactory serverTaskFactory;
        readonly IEventStore eventStore;
        readonly IReadOnlyDocumentStore<Project, string> projectDocumentStore;
        readonly IDocumentStore<Core.Model.ServerTasks.ServerTask, string> serverTaskDocumentStore;

        public ExportProjectCommandHandler(IServerTaskFactory serverTaskFactory,
            IEventStore eventStore,
            IReadOnlyDocumentStore<Project, string> projectDocumentStore,
            IDocumentStore<Core.Model.ServerTasks.ServerTask, string> serverTaskDocumentStore)
        {
            this.serverTaskFactory = serverTaskFactory;
            this.eventStore = eventStore;
            this.projectDocumentStore = projectDocumentStore;
            this.serverTaskDocumentStore = serverTaskDocumentStore;
        }

        public async Task<ExportProjectResponse> Handle(ExportProjectCommand command, CancellationToken cancellationToken)
        {
            if (command.IncludedProjectIds.None())
                throw new DomainException("Please specify at least one project to export");

            if (command.Password.NewValue.IsNullOrEmpty())
                throw new DomainException("Please specify a non-whitespace password");

            if (!PasswordValidator.IsPasswordStrongEnough(command.Password.NewValue))
                throw new DomainException("The password was too weak. Please try including a mix of numbers, uppercase and lowercase letters, and special characters.");

            var projectIds = command.IncludedProjectIds.Select(projectId => projectId.Value).ToList();

            // Ids that match no project are dropped silently here; the call fails only when none
            // of the ids is found.
            var projects = await projectDocumentStore.GetManyAsync(projectIds, cancellationToken);
            if (projects.None())
                throw new DomainException("Specified Projects do not exist");

            // The space is taken from the first loaded project and applied to the whole export.
            var spaceId = projects.First().SpaceId;
            var task = await serverTaskFactory.ExportProjects(spaceId, projects.ToArray(), command.Password.NewValue.ToSensitiveString(), cancellationToken);

            // The task is saved before the audit event is written, so if saving throws, no event
            // is recorded.
            await serverTaskDocumentStore.Add(task, cancellationToken);
            AddAuditEvent(spaceId, projects);

            return new ExportProjectResponse(projects.Select(p => p.Id.ToProjectId()).ToList(), task.Id);
        }

        private void AddAuditEvent(SpaceId spaceId, IReadOnlyList<Project> exportedProjects)
        {
            // Builds a message such as "Export queued for projects A,B,C". Every project except
            // the last gets a reference followed by a comma, and the last is appended alone, so
            // there is no trailing comma. Last() needs at least one project, which Handle
            // guarantees before calling this.
            var eventBuilder = Event.Build(EventCategory.ProjectExported, spaceId);

            eventBuilder.Append("Export queued for projects ");

            exportedProjects
                .SkipLast(1)
                .ForEach(p => eventBuilder.AppendReference(p.Name, p.Id).Append(","));

            eventBuilder.AppendReference(exportedProjects.Last().Name, exportedProjects.Last().Id);

            eventStore.Store(eventBuilder);
        }
    }
}
