/*
 * Handles community step templates. They are written out as documents on export, but import never
 * creates one. Instead, import links each imported template to a template of the same name that
 * already exists on the target server. Export adds a warning whenever it wrote out any new
 * template, because the importing server needs that feature enabled.
 */
using System.Collections.Generic;
using System.Linq;
using Octopus.Core.Model.Projects;
using Octopus.Core.RelationalStorage;
using Octopus.CoreUtilities.Extensions;
using Octopus.Diagnostics;
using Octopus.Server.Extensibility.HostServices.Diagnostics;
using Octopus.Shared;

namespace Octopus.ImportExport.DocumentSources;

internal class CommunityActionTemplateDocumentSource : DocumentSourceBase<CommunityActionTemplate, string>
{
    public void ProcessDocumentsForExport(ExportContext context, string[] ids)
    {
        // The warning is written only when this call exported at least one template not already
        // processed. A call whose ids were all handled before adds no warning.
        if (context.DocumentProcessor.Process<CommunityActionTemplate>(() =>
            {
                return context.LoadManyRequired<CommunityActionTemplate>(ids).Select(x => new ExportDocument<CommunityActionTemplate>(x)).ToArray();
            }, cat =>
            {
                context.WithinLogContext<CommunityActionTemplate>($"Exported '{cat.Name}'");
            }).NewlyProcessed.Any())
        {
            context.WithinLogContext<CommunityActionTemplate>((taskLog) =>
            {
                taskLog.Warn(
                    "Exporting a Community Step Template requires Community Step Templates to be enabled on the importing Octopus Server.");
            });
        }
    }

    public ImportedDocumentMapping<CommunityActionTemplate, string>[] ImportDocuments(ImportContext context, string[] ids)
    {
        var imported = context.DocumentProvider.GetAll<CommunityActionTemplate, string>().Where(x => ids.Contains(x.OriginalId)).ToList();

        var importTemplateNames = imported.Select(ct => ct.Document.Name);

        // Target templates are keyed by name. Two target templates with the same matching name
        // would make ToDictionary throw.
        var existing = context.QueryExecutor.Query<CommunityActionTemplate>().Where(ct => importTemplateNames.Contains(ct.Name)).ToList()
            .ToDictionary(k => k.Name);

        var found = new List<ImportedDocumentMapping<CommunityActionTemplate, string>>();
        foreach (var import in imported)
        {
            // One imported template with no same-named target template stops the whole import with
            // a ControlledFailureException. No partial list is returned.
            if (!existing.ContainsKey(import.Document.Name))
            {
                throw new ControlledFailureException($"Could not find Community Step Template named '{import.Document.Name}'. Ensure that the Community Step Template feature is enabled and the library has updated, or remove the reference to it in the step.");
            }

            // The source id is paired with the existing target template, so references to it
            // resolve to the target's copy.
            found.Add(new ImportedDocumentMapping<CommunityActionTemplate, string>(import.OriginalId, existing[import.Document.Name]));
        }

        return found.ToArray();
    }
}
