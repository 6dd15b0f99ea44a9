/*
 * Adds a nullable ServerActionHandlerExecutionId link to BaseDispatcherExecution. It also creates
 * ServerActionHandlerExecution, which can point at a row in one of two new tables,
 * HealthCheckExecution or UpdateMachinesInDeploymentExecution. All of it runs as one SQL batch,
 * and export sets are left unchanged.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.CommonUpgraders;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0558AddResilientHealthCheckStep : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
        }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            // The new column is nullable, so existing dispatcher rows take NULL and pass the
            // foreign key added last. The two child tables are created before
            // ServerActionHandlerExecution, whose keys to them use ON DELETE CASCADE: deleting a
            // HealthCheckExecution or UpdateMachinesInDeploymentExecution row also deletes the
            // handler rows pointing at it. The dispatcher key has no cascade, so a handler row
            // cannot be deleted while a dispatcher row still references it. Indexes cover all
            // three foreign key columns.
            commandExecutor.ExecuteNonQuery(@"    ALTER TABLE [Executions].[BaseDispatcherExecution] ADD [ServerActionHandlerExecutionId] uniqueidentifier NULL;
    
    CREATE TABLE [Executions].[HealthCheckExecution] (
        [Id] uniqueidentifier NOT NULL,
        [Discriminator] nvarchar(34) NOT NULL,
        [HealthCheckId] nvarchar(max) NULL,
        [IsCompleted] bit NOT NULL,
        CONSTRAINT [PK_HealthCheckExecution] PRIMARY KEY ([Id])
    );
    
    CREATE TABLE [Executions].[UpdateMachinesInDeploymentExecution] (
        [Id] uniqueidentifier NOT NULL,
        [Discriminator] nvarchar(55) NOT NULL,
        [IsCompleted] bit NOT NULL,
        CONSTRAINT [PK_UpdateMachinesInDeploymentExecution] PRIMARY KEY ([Id])
    );
    
    CREATE TABLE [Executions].[ServerActionHandlerExecution] (
        [Id] uniqueidentifier NOT NULL,
        [Discriminator] nvarchar(34) NOT NULL,
        [HealthCheckExecutionId] uniqueidentifier NULL,
        [UpdateMachinesInDeploymentExecutionId] uniqueidentifier NULL,
        [IsCompleted] bit NOT NULL,
        CONSTRAINT [PK_ServerActionHandlerExecution] PRIMARY KEY ([Id]),
        CONSTRAINT [FK_ServerActionHandlerExecution_HealthCheckExecution_HealthCheckExecutionId] FOREIGN KEY ([HealthCheckExecutionId]) REFERENCES [Executions].[HealthCheckExecution] ([Id]) ON DELETE CASCADE,
        CONSTRAINT [FK_ServerActionHandlerExecution_UpdateMachinesInDeploymentExecution_UpdateMachinesInDeploymentExecutionId] FOREIGN KEY ([UpdateMachinesInDeploymentExecutionId]) REFERENCES [Executions].[UpdateMachinesInDeploymentExecution] ([Id]) ON DELETE CASCADE
    );
    
    CREATE INDEX [IX_BaseDispatcherExecution_ServerActionHandlerExecutionId] ON [Executions].[BaseDispatcherExecution] ([ServerActionHandlerExecutionId]);
    
    CREATE INDEX [IX_ServerActionHandlerExecution_HealthCheckExecutionId] ON [Executions].[ServerActionHandlerExecution] ([HealthCheckExecutionId]);
    
    CREATE INDEX [IX_ServerActionHandlerExecution_UpdateMachinesInDeploymentExecutionId] ON [Executions].[ServerActionHandlerExecution] ([UpdateMachinesInDeploymentExecutionId]);
    
    ALTER TABLE [Executions].[BaseDispatcherExecution] ADD CONSTRAINT [FK_BaseDispatcherExecution_ServerActionHandlerExecution_ServerActionHandlerExecutionId] FOREIGN KEY ([ServerActionHandlerExecutionId]) REFERENCES [Executions].[ServerActionHandlerExecution] ([Id]);");
        }
    }
}
