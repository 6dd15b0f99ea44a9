/*
 * Adds a nullable PrivateSpaceOwner column to Space. For private spaces, it fills the column from
 * the members of that space's "Space Managers" team.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0324AddPrivateSpaceOwnerColumn : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
            //nothing to do
        }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            commandExecutor.ExecuteNonQuery(@"
ALTER TABLE [dbo].[Space] 
ADD [PrivateSpaceOwner] nvarchar(50)
");
            // SUBSTRING from position 2 for LEN-2 characters drops the first and last character; a
            // 9-character value yields characters 2 through 8. Empty values are excluded because
            // their length would go negative.
            commandExecutor.ExecuteNonQuery(@"
UPDATE t1
  SET t1.PrivateSpaceOwner = SUBSTRING(t2.MemberUserIds, 2, LEN(t2.MemberUserIds)-2)
  FROM Space AS t1
  INNER JOIN dbo.Team AS t2
  ON t1.Id = t2.SpaceId
  WHERE t1.IsPrivate = 1 AND t2.Name = 'Space Managers' AND t2.MemberUserIds <> '';
");
        }
    }
}
