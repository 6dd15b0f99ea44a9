/*
 * Walks the actions of a deployment process and sends each one to two groups of sources. First
 * come the type-specific sources whose ActionType equals the action's type, then every general
 * action source. Export and import follow the same order inside a child breadcrumb named after the
 * action, so nested work is attributed to that action and logs stay in the parent's logging block.
 * Import sources change the action object they are given, so a later source sees properties
 * already rewritten by an earlier one.
 */
using System.Linq;
using Octopus.Core.Model.Projects;
using Octopus.Server.Extensibility.HostServices.Diagnostics;

namespace Octopus.ImportExport.DocumentSources.ActionDocumentSources
{
    class ActionDocumentSource
    {
        /// <summary>
        /// Matched by equality against each action's ActionType; zero, one or several may apply to
        /// a single action.
        /// </summary>
        readonly ISpecificActionTypeDocumentSource[] specificActionDocumentSources;
        readonly IActionDocumentSource[] actionDocumentSources;

        public ActionDocumentSource(ISpecificActionTypeDocumentSource[] specificActionDocumentSources, IActionDocumentSource[] actionDocumentSources)
        {
            this.specificActionDocumentSources = specificActionDocumentSources;
            this.actionDocumentSources = actionDocumentSources;
        }

        public void ProcessForExport(ExportContext context, ITaskLog taskLog, DeploymentAction[] actions, ImportExportBreadcrumb exportBreadcrumb)
        {
            foreach (var action in actions)
            {
                taskLog.Verbose($"Processing action '{action.Name}' ({action.ActionType})");
                exportBreadcrumb.WithinChildBreadcrumb<DeploymentAction>(action.Name, breadcrumb =>
                {
                    // Type-specific sources always run before the general ones for the same
                    // action.
                    foreach (var actionDocumentSource in specificActionDocumentSources.Where(actionDocumentSource => actionDocumentSource.ActionType == action.ActionType))
                    {
                        actionDocumentSource.ProcessForExport(context, taskLog, action, breadcrumb);
                    }
                    
                    foreach (var actionDocumentSource in actionDocumentSources)
                    {
                        actionDocumentSource.ProcessForExport(context, action, breadcrumb);
                    }
                }, taskLog, LoggingBlockOwnership.UsesParentBlock);
            }
        }
        
        public void ImportDocuments(ImportContext context, DeploymentAction[] actions, ITaskLog taskLog, ImportExportBreadcrumb importBreadcrumb)
        {
            foreach (var action in actions)
            {
                taskLog.Verbose($"Processing action '{action.Name}' ({action.ActionType})");
                importBreadcrumb.WithinChildBreadcrumb<DeploymentAction>(action.Name, breadcrumb =>
                {
                    foreach (var actionDocumentSource in specificActionDocumentSources.Where(actionDocumentSource => actionDocumentSource.ActionType == action.ActionType))
                    {
                        actionDocumentSource.ImportActionDependencies(context, taskLog, action, breadcrumb);
                    }
                    
                    foreach (var actionDocumentSource in actionDocumentSources)
                    {
                        actionDocumentSource.ImportActionDependencies(context, action, breadcrumb);
                    }
                }, taskLog, LoggingBlockOwnership.UsesParentBlock);
            }
        }
    }
}
