/*
 * Replaces dbo.GetNextKeyBlock, the stored procedure that reserves blocks of keys per collection
 * in KeyAllocation. The first batch drops any existing procedure and the second creates the new
 * one. They must stay separate calls and run in that order. UpgradeExportSet does nothing.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0522FixKeyAllocationRaceCondition : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        commandExecutor.ExecuteNonQuery("""
                                        -- CREATE PROCEDURE must be the first thing in any batch, drop the old proc here
                                        IF EXISTS (SELECT NULL FROM sys.procedures WHERE name = 'GetNextKeyBlock' AND SCHEMA_NAME(schema_id) = 'dbo')
                                            DROP PROCEDURE dbo.GetNextKeyBlock
                                        """);

        // Inside one transaction, the UPDATE raises Allocated by @blockSize and stores the new
        // total in @result. UPDLOCK with SERIALIZABLE holds the row, or the key range where it is
        // missing, until COMMIT, so concurrent callers for one collection wait in turn rather than
        // reading the same total or both inserting. Example: Allocated 100 with @blockSize 20
        // gives 120. When no row matched, @@ROWCOUNT is 0, and a row starting at @blockSize is
        // inserted and selected as bigint.
        commandExecutor.ExecuteNonQuery("""
                                        CREATE PROCEDURE dbo.GetNextKeyBlock
                                        (
                                            @collectionName nvarchar(50),
                                            @blockSize int
                                        )
                                        AS
                                        BEGIN
                                            BEGIN TRANSACTION

                                            SET NOCOUNT ON
                                            DECLARE @result bigint
                                        
                                            UPDATE KeyAllocation WITH (UPDLOCK, SERIALIZABLE)
                                                SET @result = Allocated = (Allocated + @blockSize)
                                                WHERE CollectionName = @collectionName

                                            if (@@ROWCOUNT = 0)
                                            begin
                                                INSERT INTO KeyAllocation (CollectionName, Allocated) values (@collectionName, @blockSize)
                                                SELECT CAST(@blockSize as bigint) -- type must be the same as @result
                                            end
                                        
                                            SELECT @result

                                            COMMIT TRANSACTION
                                        END
                                        """);
    }

}
