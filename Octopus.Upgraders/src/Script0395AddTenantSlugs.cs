using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0395AddTenantSlugs : UpgradeScript
{
    /// <summary>
    /// The length is kept as a string because it is spliced directly into the ALTER TABLE text.
    /// </summary>
    const string SlugColumnLength = "210";
    const string TenantTable = "Tenant";
    const string SpaceTable = "Space";
    const string SpaceIdField = "SpaceId";

    // By default, slugs are generated using the cleaning method from UpgradeScript, but there are certain words that
    // cannot be a slug as they could be confused for slugs that reference all of something.  Therefore, this list
    // contains all reserved slugs that are not valid.  If a resource has one of these as its name, then the generated
    // slug will be the ID instead of a sanitized name.  The implementation for API usage is to simply disallow any
    // manually set slugs that match these words.
    static readonly string[] ReservedSlugs = { "all" };

    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
        var tenantExportSets = exportSet.GetAll(TenantTable);
        // Export sets get the same slug generation and reserved-word handling as the database
        // rows.
        Script0330AddSlugs.SetSlugsForExportSet(exportSet, tenantExportSets, ReservedSlugs, SpaceIdField);
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // The slug column is added as nullable so existing tenants can be altered before any slugs
        // exist.
        commandExecutor.ExecuteNonQuery($"alter table [dbo].[Tenant] add {Script0330AddSlugs.SlugField} nvarchar({SlugColumnLength});");

        // Slugs must be filled in before the constraint below is added, or rows with matching
        // empty slugs within a space would break uniqueness.
        Script0330AddSlugs.GenerateSlugs(TenantTable,
            SpaceTable,
            SpaceIdField,
            ReservedSlugs, commandExecutor,
            log);

        // Slugs must be unique per space, so two tenants in different spaces can share the same
        // slug.
        commandExecutor.ExecuteNonQuery($"alter table [dbo].[Tenant] add constraint UQ_TenantSlugUniquePerSpace unique nonclustered ([SpaceId], [{Script0330AddSlugs.SlugField}]);");
    }
}
