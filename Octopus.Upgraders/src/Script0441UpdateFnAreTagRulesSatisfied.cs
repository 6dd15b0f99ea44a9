/*
 * Redefines fnAreTagRulesSatisfied to read each tenant's tags from TenantTag rows and return a
 * tenant only when, for every tag set named in @tags, it holds at least one of the requested tags
 * in that set. COUNT(*) counts the requested sets, while SUM(HasTag) counts only those the LEFT
 * JOIN matched, because unmatched rows give NULL. When the split yields no rows, SUM is NULL and
 * the comparison is never true.
 */
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;
using DbUp.Engine.Output;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0441UpdateFnAreTagRulesSatisfied : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
        }
        
        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            // SUBSTRING from position 0 with length CHARINDEX returns the text before the first
            // slash. For TagSets-1/Tags-2 the slash is at 10, giving the nine characters
            // TagSets-1.
            commandExecutor.ExecuteNonQuery(@"ALTER FUNCTION [dbo].[fnAreTagRulesSatisfied]
(
	@tags NVARCHAR(MAX)
)
RETURNS TABLE
AS
RETURN (
	SELECT * FROM Tenant
	WHERE EXISTS (
		SELECT * FROM
		(
			SELECT COUNT(*) TagSetCount, SUM(HasTag) TagSetsPresent
			FROM (
				SELECT DISTINCT SUBSTRING(Value, 0, CHARINDEX('/', Value, 0)) AS TagSetId
				FROM [fnSplitReferenceCollectionAsTable](@tags)
			) TagSets
			LEFT JOIN (
				SELECT DISTINCT TagSetId, 1 AS HasTag
				FROM (
					SELECT TT.TagId, SUBSTRING(TT.TagId, 0, CHARINDEX('/', TT. TagId, 0)) as TagSetId
					FROM TenantTag AS TT
                    WHERE TT.TenantId = Tenant.Id
				) AS F
				WHERE TagId IN (
					SELECT Value
					FROM [fnSplitReferenceCollectionAsTable](@tags)
				)
				GROUP BY TagSetId
			) T ON T.TagSetId =  TagSets.TagSetId
		) X
		WHERE TagSetCount = TagSetsPresent
	)
)");

        }
    }
}
