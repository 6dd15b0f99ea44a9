/*
 * Exports and imports teams for a space. Export loads the requested ids in one read-committed
 * transaction scoped to the space plus system-level records, wraps each as an export document and
 * logs it by name. Import passes each incoming team through the document processor inside a child
 * breadcrumb. It maps the team to an existing one matched by name, then by slug, in the expected
 * scope. If none matches, it creates an empty team in the target space. An unmatched system-level
 * team (null SpaceId) stops with a controlled failure instead of being created.
 */
using System.Data;
using System.Linq;
using Octopus.Core.Diagnostics;
using Octopus.Core.Model.Users;
using Octopus.Core.RelationalStorage;
using Octopus.Server.Extensibility.HostServices.Diagnostics;
using Octopus.Server.MessageContracts.Features.Spaces;
using Octopus.Server.MessageContracts.Features.Teams;
using Octopus.Shared;

namespace Octopus.ImportExport.DocumentSources
{
    class TeamDocumentSource : DocumentSourceBase<Team, string>
    {
        readonly IOctopusRelationalStore store;

        public TeamDocumentSource(IOctopusRelationalStore store)
        {
            this.store = store;
        }

        public ExportProcessingResult<Team, string> ProcessDocumentsForExport(ExportContext context, string[] ids)
        {
            return context.DocumentProcessor.Process(() =>
                {
                    // ToArray runs inside the using block, so the lazy Select finishes before the
                    // transaction is disposed.
                    using (var transaction = store.BeginTransaction("TeamDocumentSource.ProcessDocumentsForExport", IsolationLevel.ReadCommitted))
                        return transaction.ForSpecificSpaceAndSystem(context.SpaceId)
                            .LoadManyRequired<ConfigurableTeam, string>(ids)
                            .Select(x => new ExportDocument<Team>(x))
                            .ToArray();
                },
                team => context.WithinLogContext<Team>($"Exported '{team.Name}'"));
        }

        class CannotCreateSystemTeamException : ControlledFailureException
        {
            public CannotCreateSystemTeamException(string name)
                : base("We couldn't create a system team for you. Please manually create a system team called '" + name + "', or remove the reference to this team from the source project")
            {
            }
        }

        public ImportProcessingResult<Team, string> ImportDocuments(ImportContext context, string[] ids, ImportExportBreadcrumb importBreadcrumb)
        {
            // Every team in the batch shares this one transaction and the executor built from it.
            // Both end only after Process returns.
            using (var transaction = store.BeginTransaction("TeamDocumentSource.ImportDocuments", IsolationLevel.ReadCommitted))
            {
                var spaceAndSystemQueryExecutor = transaction.ForSpecificSpaceAndSystem(context.SpaceId);

                return context.DocumentProcessor
                    .Process<Team, string>(ids, importedTeam => context.WithinLogContext<Team, ImportedDocumentMapping<Team, string>>(taskLog =>  importBreadcrumb.WithinChildBreadcrumb(importedTeam.Document, breadcrumb => ImportTeam(context, importedTeam, spaceAndSystemQueryExecutor, taskLog), taskLog)));
            }
        }

        ImportedDocumentMapping<Team, string> ImportTeam(ImportContext context,
            ImportDocument<Team, string> importedTeam, 
            IOctopusQueryExecutor spaceAndSystemQueryExecutor,
            ITaskLog taskLog)
        {
            // A system team (null SpaceId) is searched among system teams. Any space team is
            // searched in the target space, whatever space it came from. For example, a team from
            // Spaces-1 imported into Spaces-2 is matched against SpaceId Spaces-2.
            var expectedTargetSpaceId = importedTeam.Document.SpaceId == null ? null : context.SpaceId;
            var existing = spaceAndSystemQueryExecutor.Query<Team>().FirstOrDefault(t => t.Name == importedTeam.Document.Name && t.SpaceId == expectedTargetSpaceId);
            // A name match wins. The slug is tried only when no team in that scope has the same
            // name.
            if (existing == null)
            {
                // If not exists by name, try by slug
                existing = spaceAndSystemQueryExecutor.Query<Team>().FirstOrDefault(t => t.Slug == importedTeam.Document.Slug && t.SpaceId == expectedTargetSpaceId);
            }

            if (existing != null)
            {
                taskLog.Info($"Matched existing '{existing.Name}' (Id: {existing.Id}, Slug: {existing.Slug})");
                // The existing team is reused as is, and none of the imported fields are copied
                // onto it.
                return new ImportedDocumentMapping<Team, string>(importedTeam.OriginalId, existing);
            }

            if (expectedTargetSpaceId != null)
            {
                // The new team keeps the source name, slug and description but none of its members
                // or roles, hence "empty".
                var newTeamId = spaceAndSystemQueryExecutor.AllocateId<Team, string>().ToTeamId();
                var team = new ConfigurableTeam(context.SpaceId,
                    newTeamId,
                    importedTeam.Document.Name,
                    importedTeam.Document.Slug,
                    importedTeam.Document.Description);
                // The insert goes through context.QueryExecutor, not the transaction opened in
                // ImportDocuments.
                Insert(team, context.QueryExecutor);
                taskLog.Info($"Created new empty team '{team.Name}' ({team.Id})");

                return new ImportedDocumentMapping<Team, string>(importedTeam.OriginalId, team);
            }

            // Reached only for a system team with no name or slug match.
            throw new CannotCreateSystemTeamException(importedTeam.Document.Name);
        }
    }
}
