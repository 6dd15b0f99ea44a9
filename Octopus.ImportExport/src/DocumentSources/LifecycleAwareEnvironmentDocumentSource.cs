/*
 * Handles deployment environments together with the lifecycles that parent environments point to.
 * Import reads each environment from the imported documents, imports the parent environments'
 * lifecycles first, then imports all the given environments and returns that result. Export sends
 * parent environments on only as lifecycle ids and exports just the remaining environments
 * directly.
 */
using System.Collections.Generic;
using System.Linq;
using Octopus.Core.Model.Environments;
using Octopus.Server.MessageContracts.Features.DeploymentEnvironments;
using Octopus.Shared.Util;

namespace Octopus.ImportExport.DocumentSources;

internal class LifecycleAwareEnvironmentDocumentSource
{
    private readonly LifecycleDocumentSource lifecycleDocumentSource;
    private readonly EnvironmentDocumentSource environmentDocumentSource;

    public LifecycleAwareEnvironmentDocumentSource(LifecycleDocumentSource lifecycleDocumentSource, EnvironmentDocumentSource environmentDocumentSource)
    {
        this.lifecycleDocumentSource = lifecycleDocumentSource;
        this.environmentDocumentSource = environmentDocumentSource;
    }

    public ImportProcessingResult<DeploymentEnvironmentBase, string> ImportDocuments(ImportContext context, IEnumerable<DeploymentEnvironmentId> ids, ImportExportBreadcrumb importBreadcrumb)
    {
        var lifecycleIds = new List<string>();
        foreach (var environmentId in ids)
        {
            // GetRequired means each id must be among the imported documents; only a
            // ParentDeploymentEnvironment carries a LifecycleId.
            if (context.DocumentProvider.GetRequired<DeploymentEnvironmentBase, string>(environmentId.Value).Document is ParentDeploymentEnvironment parentEnvironment)
            {
                lifecycleIds.Add(parentEnvironment.LifecycleId.Value);
            }
        }

        // Lifecycles go in before any environment, so they are already imported when the
        // environments that reference them follow.
        lifecycleDocumentSource.ImportDocuments(context, lifecycleIds.ToArray(), importBreadcrumb);

        // Every given id is imported here, parent environments included, unlike the export path.
        return environmentDocumentSource.ImportDocuments(context, ids.ToArray(), importBreadcrumb);
    }

    public void ProcessDocumentsForExport(ExportContext context, DeploymentEnvironmentId[] ids, ImportExportBreadcrumb exportBreadcrumb)
    {
        List<DeploymentEnvironmentId> environmentsWithoutLifecycle = new();
        List<string> lifecycleIds = new();

        foreach (var id in ids!)
        {
            // A parent environment is not exported directly here, only its lifecycle id is passed
            // on; ids [P, E] with P a parent give lifecycles [P's lifecycle] and environments [E].
            if (context.LoadRequired<DeploymentEnvironmentBase, string>(id.Value) is ParentDeploymentEnvironment parentEnvironment)
            {
                lifecycleIds.Add(parentEnvironment.LifecycleId.Value);
            }
            else
            {
                environmentsWithoutLifecycle.Add(id);
            }
        }

        lifecycleDocumentSource.ProcessDocumentsForExport(context, lifecycleIds.ToArray(), exportBreadcrumb);

        environmentDocumentSource.ProcessDocumentsForExport(context, environmentsWithoutLifecycle.ToArray());
    }
}
