/*
 * Replaces the GetNextKeyBlock stored procedure, which reserves a block of keys for a named
 * collection in KeyAllocation and returns the new allocated total.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0402AddOctopusKeyAllocator : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // SERIALIZABLE inside a transaction stops two callers from reading the same Allocated
        // value. The UPDATE assigns the new total to both the column and @result. If no row
        // matched, a row is inserted with @blockSize. Example: Allocated 100 and blockSize 20
        // returns 120.
        commandExecutor.ExecuteNonQuery(@"
ALTER PROCEDURE [dbo].[GetNextKeyBlock]
(
	@collectionName nvarchar(50),
	@blockSize int
)
AS
BEGIN
    SET NOCOUNT ON
    SET TRANSACTION ISOLATION LEVEL SERIALIZABLE
    BEGIN TRANSACTION
        DECLARE @result int

        UPDATE KeyAllocation
            SET @result = Allocated = (Allocated + @blockSize)
            WHERE CollectionName = @collectionName

        if (@@ROWCOUNT = 0)
        begin
            INSERT INTO KeyAllocation (CollectionName, Allocated) values (@collectionName, @blockSize)
            SET @result = @blockSize
        end

        SELECT @result
    COMMIT
END
            ");
    }
}
