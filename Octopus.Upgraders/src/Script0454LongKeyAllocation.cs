/*
 * Widens KeyAllocation.Allocated to bigint and recreates the GetNextKeyBlock procedure so that it
 * hands out key blocks as bigint values.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0454LongKeyAllocation : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        commandExecutor.ExecuteNonQuery(@"ALTER TABLE [dbo].[KeyAllocation] ALTER COLUMN [Allocated] bigint not null;

-- CREATE PROCEDURE must be the first thing in any batch, drop the old proc here
IF EXISTS (SELECT NULL FROM sys.procedures WHERE name = 'GetNextKeyBlock' AND SCHEMA_NAME(schema_id) = 'dbo')
	DROP PROCEDURE dbo.GetNextKeyBlock");

        // The UPDATE adds the block size and captures the new total in @result in one statement.
        // For example, Allocated 100 with blockSize 20 stores 120 and returns 120. An unknown
        // collection gets a new row holding blockSize, and that value is returned as the first
        // result set.
        commandExecutor.ExecuteNonQuery(@"CREATE PROCEDURE dbo.GetNextKeyBlock
(
	@collectionName nvarchar(50),
	@blockSize int
)
AS
BEGIN
	SET NOCOUNT ON
	DECLARE @result bigint

	UPDATE KeyAllocation
		SET @result = Allocated = (Allocated + @blockSize)
		WHERE CollectionName = @collectionName

	if (@@ROWCOUNT = 0)
	begin
		INSERT INTO KeyAllocation (CollectionName, Allocated) values (@collectionName, @blockSize)
		SELECT CAST(@blockSize as bigint) -- type must be the same as @result
	end

	SELECT @result
END");
    }
}
