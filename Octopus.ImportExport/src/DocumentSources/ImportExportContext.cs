/*
 * Routes task log output into a tree of correlation ids built from the root id, a model type name,
 * a project id and child ids. Any heading id whose heading is written is recorded in
 * HeadingCorrelationIds, and that check keeps a heading from being written twice. Dispose then
 * finishes the log of every recorded heading. Some overloads write their headings first; others
 * only log and rely on a matching Ensure…Heading call. The second constructor stores a caller's
 * heading set, so contexts given the same set share which headings have been written.
 */
using System;
using System.Collections.Generic;
using Octopus.Core.Model.Projects;
using Octopus.Server.Extensibility.HostServices.Diagnostics;
using Octopus.Server.MessageContracts.Diagnostics;
using Octopus.Server.MessageContracts.Features.Projects;
using Octopus.Shared.Util;

namespace Octopus.ImportExport.DocumentSources
{
    internal abstract class ImportExportContext : IDisposable
    {
        protected readonly ITaskLog TaskLog;
        protected readonly CorrelationId RootCorrelationId;
        private readonly ITaskLogFactory taskLogFactory;

        /// <summary>
        /// Filled only by EnsureHeading; Dispose reads it to finish each heading's log.
        /// </summary>
        protected readonly HashSet<CorrelationId> HeadingCorrelationIds = new();

        protected ImportExportContext(ITaskLog taskLog, CorrelationId rootCorrelationId, ITaskLogFactory taskLogFactory)
        {
            TaskLog = taskLog;
            RootCorrelationId = rootCorrelationId;
            this.taskLogFactory = taskLogFactory;
        }

        protected ImportExportContext(ITaskLog taskLog, HashSet<CorrelationId> headingCorrelationIds, CorrelationId rootCorrelationId, ITaskLogFactory taskLogFactory)
            : this(taskLog, rootCorrelationId, taskLogFactory)
        {
            // This replaces the set made by the field initializer with the caller's instance, so
            // additions are visible to every holder of that set.
            HeadingCorrelationIds = headingCorrelationIds;
        }

        public void Dispose()
        {
            // A fresh task log is created for each recorded id just to finish it; ids never given
            // a heading are not finished here.
            foreach (var headingCorrelationId in HeadingCorrelationIds)
            {
                var taskLog = taskLogFactory.Create(headingCorrelationId);
                taskLogFactory.Finish(taskLog);
            }
        }

        private void WithinLogContext(CorrelationId correlationId, Action<ITaskLog> logCallback)
        {
            WithinLogContext(
                correlationId,
                taskLog =>
                {
                    logCallback(taskLog);
                    return 0;
                });
        }

        private TReturn WithinLogContext<TReturn>(CorrelationId correlationId, Func<ITaskLog, TReturn> logCallback)
        {
            var item = taskLogFactory.Create(correlationId);
            return logCallback(item);
        }

        public void WithinLogContext<TModel>(Action<ITaskLog> logCallback, string? documentTypeName = null)
        {
            WithinLogContext<TModel, int>(taskLog =>
                                          {
                                              logCallback(taskLog);
                                              return 0;
                                          },
                                          documentTypeName);
        }

        public TReturn WithinLogContext<TModel, TReturn>(Func<ITaskLog, TReturn> logCallback, string? documentTypeName = null)
        {
            // documentTypeName changes only the heading text. The correlation id always uses
            // typeof(TModel).Name, so two names for the same TModel share one node, and only the
            // first name becomes its heading.
            var nodeName = documentTypeName ?? typeof(TModel).Name;
            EnsureHeading<TModel>(nodeName);
            return WithinLogContext($"{RootCorrelationId}/{typeof(TModel).Name}".ToCorrelationId(), logCallback);
        }

        public void WithinLogContext(Action<ITaskLog> logCallback)
        {
            WithinLogContext($"{RootCorrelationId}".ToCorrelationId(), logCallback);
        }

        protected void EnsureHeading(CorrelationId correlationId, string heading, bool suppressHumanizer = false)
        {
            // Blank headings are neither written nor recorded, so a later call for the same id
            // with a real heading can still write it.
            if (string.IsNullOrWhiteSpace(heading) || HeadingCorrelationIds.Contains(correlationId))
                return;

            HeadingCorrelationIds.Add(correlationId);
            // Unless suppressHumanizer is set, the heading is split on Pascal case and made plural
            // before being logged.
            WithinLogContext(correlationId, l => l.Info(suppressHumanizer ? heading : heading.SplitPascalCase().Plural(2)));
        }

        protected void EnsureHeading<TModel>(string heading, bool suppressHumanizer = false)
        {
            var correlationId = $"{RootCorrelationId}/{typeof(TModel).Name}".ToCorrelationId();
            EnsureHeading(correlationId, heading, suppressHumanizer);
        }

        public void WithinLogContext<TModel>(string infoMessage, string? documentType = null)
        {
            // With a null documentType, this call returns at once because the heading is blank.
            // The following call then writes the heading from the type name. With a documentType,
            // this call writes it and the next call finds it already recorded.
            EnsureHeading<TModel>(documentType);
            WithinLogContext<TModel>(l => l.Info(infoMessage), documentType);
        }

        /// <summary>
        /// Writes no heading, and unlike the overloads above it puts documentType, when given, into
        /// the id path itself: root/{documentType}/{id}.
        /// </summary>
        public void WithinLogContext<TModel>(string id, Action<ITaskLog> logCallback, string? documentType = null)
        {
            var nodeName = documentType ?? typeof(TModel).Name;
            var item = taskLogFactory.Create($"{RootCorrelationId}/{nodeName}/{id}".ToCorrelationId());

            logCallback(item);
        }

        public void EnsureProjectHeading(ProjectId projectId, string projectHeading)
        {
            // Project names are logged as given; only the "Project" group heading is split and
            // pluralised.
            EnsureHeading($"{RootCorrelationId}/Project".ToCorrelationId(), "Project");
            EnsureHeading($"{RootCorrelationId}/Project/{projectId.Value}".ToCorrelationId(), projectHeading, true);
        }

        public void WithinProjectLogContext(ProjectId projectId, string infoMessage)
        {
            WithinProjectLogContext(projectId, l => l.Info(infoMessage));
        }

        public void WithinProjectLogContext(ProjectId projectId, Action<ITaskLog> logCallback)
        {
            EnsureHeading($"{RootCorrelationId}/Project".ToCorrelationId(), "Project");
            // Logs under root/Project/{projectId}, the same id EnsureProjectHeading uses. The
            // per-project heading comes only from that method, not from here.
            WithinLogContext<Project>(projectId.Value, logCallback);
        }

        private void EnsureProjectChildHeading<TModel>(ProjectId projectId)
        {
            var correlationId = $"{RootCorrelationId}/Project/{projectId.Value}/{typeof(TModel).Name}".ToCorrelationId();
            // The type name is the heading text, split and pluralised because suppressHumanizer
            // stays false.
            EnsureHeading(correlationId, typeof(TModel).Name);
        }

        public void WithinProjectChildLogContext<TModel>(ProjectId projectId, Action<ITaskLog> logCallback)
        {
            EnsureProjectChildHeading<TModel>(projectId);

            var taskLog = taskLogFactory.Create($"{RootCorrelationId}/Project/{projectId.Value}/{typeof(TModel).Name}".ToCorrelationId());
            logCallback(taskLog);
        }

        public void WithinProjectChildLogContext<TModel>(ProjectId projectId, string infoMessage)
        {
            WithinProjectChildLogContext<TModel>(projectId, l => l.Info(infoMessage));
        }

        public TReturn WithinProjectChildLogContext<TModel, TReturn>(ProjectId projectId, Func<ITaskLog, TReturn> logCallback)
        {
            EnsureProjectChildHeading<TModel>(projectId);

            var taskLog = taskLogFactory.Create($"{RootCorrelationId}/Project/{projectId.Value}/{typeof(TModel).Name}".ToCorrelationId());

            return logCallback(taskLog);
        }

        public void EnsureProjectGrandChildHeading<TModel>(ProjectId projectId, string childId, string childHeading)
        {
            // Writes the type heading under the project first, then the child heading beneath it,
            // unchanged.
            var parentCorrelationId = $"{RootCorrelationId}/Project/{projectId.Value}/{typeof(TModel).Name}".ToCorrelationId();
            EnsureHeading(parentCorrelationId, typeof(TModel).Name);
            EnsureHeading($"{parentCorrelationId}/{childId}".ToCorrelationId(), childHeading, true);
        }

        public void WithinProjectGrandChildLogContext<TModel>(ProjectId projectId, string childId, string infoMessage)
        {
            WithinProjectGrandChildLogContext<TModel>(projectId, childId, taskLog => taskLog.Info(infoMessage));
        }

        public void WithinProjectGrandChildLogContext<TModel>(ProjectId projectId, string childId, Action<ITaskLog> logCallback)
        {
            WithinProjectGrandChildLogContext<TModel, int>(projectId,
                                                           childId,
                                                           taskLog =>
                                                           {
                                                               logCallback(taskLog);
                                                               return 0;
                                                           });
        }

        /// <summary>
        /// Writes no headings; EnsureProjectGrandChildHeading with the same project, type and child
        /// id supplies them.
        /// </summary>
        public TReturn WithinProjectGrandChildLogContext<TModel, TReturn>(ProjectId projectId, string childId, Func<ITaskLog, TReturn> logCallback)
        {
            var taskLog = taskLogFactory.Create($"{RootCorrelationId}/Project/{projectId.Value}/{typeof(TModel).Name}/{childId}".ToCorrelationId());

            return logCallback(taskLog);
        }
    }
}
