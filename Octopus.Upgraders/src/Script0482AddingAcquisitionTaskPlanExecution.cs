/*
 * Moves per-package acquisition state from JSON columns on StepExecutionBase into a new
 * AcquisitionTaskPlanExecution table, with one row per acquisition task plan. The batches first
 * unlink CalamariExecution.PackageAcquisitionExecutionId, then create the table and its indexes.
 * Next, a cursor batch reads the old columns and the Calamari link to fill the table, and only
 * after that are the old columns dropped; dropping them earlier would lose the data the copy
 * reads. Every copied row takes FailureOccurred from the step-level flag, points
 * PackageAcquisitionExecutionId back at its step, and starts with OutputVariableProgressTracked at
 * 0.
 */
using System.Linq;
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0482AddingAcquisitionTaskPlanExecution : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
        }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            // SQL Server refuses to drop a column that a foreign key or index still references, so
            // both are removed here. The column itself stays until the last batch, because the
            // data copy still matches on it.
            commandExecutor.ExecuteNonQuery(@"ALTER TABLE [Executions].[CalamariExecution] DROP CONSTRAINT [FK_CalamariExecution_StepExecutionBase_PackageAcquisitionExecutionId];");
            commandExecutor.ExecuteNonQuery(@"DROP INDEX [IX_CalamariExecution_PackageAcquisitionExecutionId] ON [Executions].[CalamariExecution];");
            // CalamariExecutionForRegisteringPackageId and StagedPackage are nullable, so a plan
            // with no linked Calamari execution or no matching staged package still gets a row.
            commandExecutor.ExecuteNonQuery(@"CREATE TABLE [Executions].[AcquisitionTaskPlanExecution] (
    [Id] nvarchar(450) NOT NULL,
    [DeploymentExecutionId] nvarchar(max) NOT NULL,
    [StepExecutionId] nvarchar(max) NOT NULL,
    [AcquisitionTaskPlan] nvarchar(max) NOT NULL,
    [CalamariExecutionForRegisteringPackageId] nvarchar(450) NULL,
    [StagedPackage] nvarchar(max) NULL,
    [IsDownloadingOnAgent] bit NOT NULL,
    [OutputVariableProgressTracked] bit NOT NULL,
    [PackageHasBeenRegisteredSuccessfully] bit NOT NULL,
    [FailureOccurred] bit NOT NULL,
    [PackageAcquisitionExecutionId] nvarchar(450) NULL,
    CONSTRAINT [PK_AcquisitionTaskPlanExecution] PRIMARY KEY ([Id]),
    CONSTRAINT [FK_AcquisitionTaskPlanExecution_CalamariExecution_CalamariExecutionForRegisteringPackageId] FOREIGN KEY ([CalamariExecutionForRegisteringPackageId]) REFERENCES [Executions].[CalamariExecution] ([Id]),
    CONSTRAINT [FK_AcquisitionTaskPlanExecution_StepExecutionBase_PackageAcquisitionExecutionId] FOREIGN KEY ([PackageAcquisitionExecutionId]) REFERENCES [Executions].[StepExecutionBase] ([Id])
);");
            
            // Indexes each nullable foreign key column of the new table.
            commandExecutor.ExecuteNonQuery(@"CREATE INDEX [IX_AcquisitionTaskPlanExecution_CalamariExecutionForRegisteringPackageId] ON [Executions].[AcquisitionTaskPlanExecution] ([CalamariExecutionForRegisteringPackageId]);");
            commandExecutor.ExecuteNonQuery(@"CREATE INDEX [IX_AcquisitionTaskPlanExecution_PackageAcquisitionExecutionId] ON [Executions].[AcquisitionTaskPlanExecution] ([PackageAcquisitionExecutionId]);");
            // An outer cursor visits each step whose AcquisitionTaskPlans is neither NULL nor
            // empty. An inner cursor, declared and deallocated on every pass, walks that JSON
            // array and inserts one row per element with a new NEWID. The Calamari variables are
            // reset first because a SELECT matching no row leaves the previous plan's values in
            // place. StagedPackage is the first StagedPackages element whose PackageId equals the
            // plan's DependencyIdentity Id, otherwise NULL. IsDownloadingOnAgent is 1 only if the
            // dictionary text contains the exact fragment "Pkg-1":true for id Pkg-1.
            // PackageHasBeenRegisteredSuccessfully needs CurrentPhase of at least 4 and a Calamari
            // row with HasCompleted 1 and Error 0; with no Calamari row it is 0.
            commandExecutor.ExecuteNonQuery(@"SET NOCOUNT ON;

DECLARE @StepExecutionId uniqueidentifier;
DECLARE @DeploymentExecutionId uniqueidentifier;
DECLARE @CalamariExecutionId uniqueidentifier;
DECLARE @AcquisitionTaskPlans NVARCHAR(MAX);
DECLARE @AcquisitionTaskPlan NVARCHAR(MAX);
DECLARE @DependencyIdentity NVARCHAR(MAX);
DECLARE @AcquisitionTaskPlanExecutionId UNIQUEIDENTIFIER;
DECLARE @StagedPackages NVARCHAR(MAX);
DECLARE @StagedPackage NVARCHAR(MAX);
DECLARE @FailureOccurredAtStepLevel bit;
DECLARE @IsDownloadingOnAgentDictionary NVARCHAR(MAX);
DECLARE @IsDownloadingOnAgent bit;
DECLARE @CurrentPhase int;
DECLARE @PackageHasBeenRegisteredSuccessfully bit;
DECLARE @CalamariFinishedSuccessfully bit;

DECLARE StepExecutionCursor CURSOR FOR
SELECT 
Id, 
DeploymentExecutionId,
AcquisitionTaskPlans,
FailureOccurredAtStepLevel,
StagedPackages,
IsDownloadingOnAgentDictionary,
CurrentPhase
FROM Executions.StepExecutionBase
where AcquisitionTaskPlans is not null and AcquisitionTaskPlans <> ''

OPEN StepExecutionCursor

FETCH NEXT FROM StepExecutionCursor INTO @StepExecutionId, @DeploymentExecutionId, @AcquisitionTaskPlans, @FailureOccurredAtStepLevel, @StagedPackages, @IsDownloadingOnAgentDictionary, @CurrentPhase

WHILE @@FETCH_STATUS = 0
BEGIN    

    DECLARE AcquisitionTaskPlansCursor CURSOR FOR
    SELECT 
    	[value],
    	JSON_VALUE(JSON_QUERY([value],'$.WorkItem.DependencyIdentity'), '$.Id')
    FROM OPENJSON(@AcquisitionTaskPlans,'$')

    OPEN AcquisitionTaskPlansCursor
    FETCH NEXT FROM AcquisitionTaskPlansCursor INTO @AcquisitionTaskPlan, @DependencyIdentity

    WHILE @@FETCH_STATUS = 0
    BEGIN

    	set @AcquisitionTaskPlanExecutionId = NEWID();
    	set @CalamariExecutionId = NULL;
    	set @CalamariFinishedSuccessfully = NULL;

    	select 
    		top 1 
    		@CalamariExecutionId = id, 
    		@CalamariFinishedSuccessfully = (case when HasCompleted = 1 and Error = 0 then 1 else 0 end)
    	from Executions.CalamariExecution 
    	where PackageAcquisitionExecutionId = @StepExecutionId

    	set @StagedPackage = (select top 1 [value] from OPENJSON(@StagedPackages,'$') where JSON_VALUE([value],'$.PackageId') = @DependencyIdentity)

    	set @IsDownloadingOnAgent = (case when CHARINDEX('""' + @DependencyIdentity + '"":true', @IsDownloadingOnAgentDictionary ) > 0 then 1 else 0 end)
    	set @PackageHasBeenRegisteredSuccessfully = (case when @CurrentPhase >= 4 and @CalamariFinishedSuccessfully = 1 then 1 else 0 end)
    	INSERT INTO [Executions].[AcquisitionTaskPlanExecution]
    			   ([Id]
    			   ,[DeploymentExecutionId]
    			   ,[StepExecutionId]
    			   ,[AcquisitionTaskPlan]
    			   ,[CalamariExecutionForRegisteringPackageId]
    			   ,[StagedPackage]
    			   ,[IsDownloadingOnAgent]
    			   ,[OutputVariableProgressTracked]
    			   ,[PackageHasBeenRegisteredSuccessfully]
    			   ,[FailureOccurred]
    			   ,[PackageAcquisitionExecutionId])
    		 VALUES
    			   (@AcquisitionTaskPlanExecutionId
    			   ,@DeploymentExecutionId
    			   ,@StepExecutionId
    			   ,@AcquisitionTaskPlan
    			   ,@CalamariExecutionId
    			   ,@StagedPackage
    			   ,@IsDownloadingOnAgent
    			   ,0
    			   ,@PackageHasBeenRegisteredSuccessfully
    			   ,@FailureOccurredAtStepLevel
    			   ,@StepExecutionId)

    	FETCH NEXT FROM AcquisitionTaskPlansCursor INTO @AcquisitionTaskPlan, @DependencyIdentity
    	END

    CLOSE AcquisitionTaskPlansCursor
    DEALLOCATE AcquisitionTaskPlansCursor

    FETCH NEXT FROM StepExecutionCursor INTO @StepExecutionId, @DeploymentExecutionId, @AcquisitionTaskPlans, @FailureOccurredAtStepLevel, @StagedPackages, @IsDownloadingOnAgentDictionary, @CurrentPhase
END
CLOSE StepExecutionCursor;
DEALLOCATE StepExecutionCursor;

SET NOCOUNT OFF");
            // This batch and the next three drop the JSON columns of StepExecutionBase. Each first
            // clears any bound default constraint, whose system-generated name is found through
            // sys.default_constraints, since a default blocks the column drop.
            commandExecutor.ExecuteNonQuery(@"DECLARE @var0 sysname;
SELECT @var0 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[StepExecutionBase]') AND [c].[name] = N'AcquisitionTaskPlans');
IF @var0 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[StepExecutionBase] DROP CONSTRAINT [' + @var0 + '];');
ALTER TABLE [Executions].[StepExecutionBase] DROP COLUMN [AcquisitionTaskPlans];");
            commandExecutor.ExecuteNonQuery(@"DECLARE @var1 sysname;
SELECT @var1 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[StepExecutionBase]') AND [c].[name] = N'IsDownloadingOnAgentDictionary');
IF @var1 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[StepExecutionBase] DROP CONSTRAINT [' + @var1 + '];');
ALTER TABLE [Executions].[StepExecutionBase] DROP COLUMN [IsDownloadingOnAgentDictionary];");
            commandExecutor.ExecuteNonQuery(@"DECLARE @var2 sysname;
SELECT @var2 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[StepExecutionBase]') AND [c].[name] = N'OutputVariableProgressTrackerDictionary');
IF @var2 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[StepExecutionBase] DROP CONSTRAINT [' + @var2 + '];');
ALTER TABLE [Executions].[StepExecutionBase] DROP COLUMN [OutputVariableProgressTrackerDictionary];");
            commandExecutor.ExecuteNonQuery(@"DECLARE @var3 sysname;
SELECT @var3 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[StepExecutionBase]') AND [c].[name] = N'StagedPackages');
IF @var3 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[StepExecutionBase] DROP CONSTRAINT [' + @var3 + '];');
ALTER TABLE [Executions].[StepExecutionBase] DROP COLUMN [StagedPackages];");
            // PackageAcquisitionExecutionId is dropped last, after the copy has used it to link
            // each step to its Calamari execution; its foreign key and index were already removed
            // in the first two batches.
            commandExecutor.ExecuteNonQuery(@"DECLARE @var4 sysname;
SELECT @var4 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[CalamariExecution]') AND [c].[name] = N'PackageAcquisitionExecutionId');
IF @var4 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[CalamariExecution] DROP CONSTRAINT [' + @var4 + '];');
ALTER TABLE [Executions].[CalamariExecution] DROP COLUMN [PackageAcquisitionExecutionId];");
        }
    }
}
