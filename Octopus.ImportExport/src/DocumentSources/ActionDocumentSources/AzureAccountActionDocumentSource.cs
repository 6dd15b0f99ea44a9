/*
 * Pulls the Azure account named by a deployment action or action template into an export, and on
 * import brings that account across and rewrites the action's account id to the id in the target.
 * Both paths go through ContainsAccountReference first, so a property that is missing, has no
 * value, or holds an Octostache expression is left exactly as written. Exporting and importing the
 * account itself is delegated to the shared SpaceAccountDocumentSource, so this class only locates
 * the id in the properties.
 */
using System;
using Octopus.Core.Model.Projects;
using Octopus.CoreUtilities.Extensions;
using Octopus.Server.Extensibility.HostServices.Diagnostics;
using Octopus.Variables;
using Octopus.Variables.Special;

namespace Octopus.ImportExport.DocumentSources.ActionDocumentSources;

class AzureAccountActionDocumentSource : IActionDocumentSource, IActionTemplateDocumentSource
{
    /// <summary>
    /// Does the actual account export and import; this class only finds the account id and passes
    /// it on.
    /// </summary>
    readonly SpaceAccountDocumentSource spaceAccountDocumentSource;

    public AzureAccountActionDocumentSource(SpaceAccountDocumentSource spaceAccountDocumentSource)
    {
        this.spaceAccountDocumentSource = spaceAccountDocumentSource;
    }

    public void ProcessForExport(ExportContext context, DeploymentAction action, ImportExportBreadcrumb exportBreadcrumb)
    {
        ExportAccount(context, action.Properties, exportBreadcrumb);
    }

    public void ProcessForExport(ExportContext context, IActionTemplate actionTemplate, ImportExportBreadcrumb exportBreadcrumb)
    {
        ExportAccount(context, actionTemplate.Properties, exportBreadcrumb);
    }

    private void ExportAccount(ExportContext context, PropertiesDictionary properties, ImportExportBreadcrumb exportBreadcrumb)
    {
        if (!ContainsAccountReference(properties))
            return;

        // The single account id is wrapped in a one-element collection because the account source
        // works on collections of ids.
        spaceAccountDocumentSource.ProcessDocumentsForExport(context, [properties[SpecialVariables.Action.Azure.AccountId].Value], exportBreadcrumb);
    }

    public void ImportActionDependencies(ImportContext context, DeploymentAction action, ImportExportBreadcrumb importBreadcrumb)
    {
        ImportAccount(context, action.Properties, importBreadcrumb);
    }

    public void ImportActionTemplateDependencies(ImportContext context, IActionTemplate actionTemplate, ImportExportBreadcrumb importBreadcrumb)
    {
        ImportAccount(context, actionTemplate.Properties, importBreadcrumb);
    }

    private void ImportAccount(ImportContext context, PropertiesDictionary properties, ImportExportBreadcrumb importBreadcrumb)
    {
        if (!ContainsAccountReference(properties))
            return;

        // Captured before the property is overwritten, because it serves both as the id to import
        // and as the key for looking up its mapping.
        var originalAccountId = properties[SpecialVariables.Action.Azure.AccountId].Value;
        var accountMap = spaceAccountDocumentSource.ImportDocuments(context, [originalAccountId], importBreadcrumb);

        // Overwrites the property in place, so the caller's action or template now points at the
        // imported account; the mapping looked up is for the same id just passed to
        // ImportDocuments.
        properties[SpecialVariables.Action.Azure.AccountId] = new PropertyValue(accountMap.GetMapping(originalAccountId).TargetId);
    }

    /// <summary>
    /// True only when the key exists, has a value, and that value holds no Octostache expression;
    /// an expression cannot be turned into a concrete account, so it is skipped on both export and
    /// import.
    /// </summary>
    public bool ContainsAccountReference(PropertiesDictionary properties)
        => properties.ContainsKey(SpecialVariables.Action.Azure.AccountId) &&
           properties[SpecialVariables.Action.Azure.AccountId].HasValue && 
           !properties[SpecialVariables.Action.Azure.AccountId].Value.ContainsAnOctostacheExpression();
}
