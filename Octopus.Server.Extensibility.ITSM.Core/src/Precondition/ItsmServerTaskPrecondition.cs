/*
 * Makes selected server tasks wait until a change request in an ITSM product is approved.
 * Initialise runs once for a task. It checks that the precondition applies, builds a context and
 * checks the licence. It then resolves the change request, logs it, writes an audit entry and
 * contributes variables to the manifest variable set. Check is polled after that and maps the
 * approval service's answer to RunNow, Wait or Fail. Both entry points share the AppliesTo filter
 * and the licence rule. Subclasses supply ContributeVariables and may override LogCustomDetails
 * and AppliesToInternal.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Octopus.Core.Features.Licensing;
using Octopus.Core.Features.Licensing.LicenseKeys;
using Octopus.Core.Model.Exceptions;
using Octopus.Core.Model.ServerTasks;
using Octopus.Core.Model.ServerTaskApproval;
using Octopus.Core.Model.Variables;
using Octopus.Core.Persistence;
using Octopus.Core.Tasks;
using Octopus.Diagnostics;
using Octopus.Server.Extensibility.Extensions.Infrastructure.Configuration;
using Octopus.Server.Extensibility.HostServices.Diagnostics;
using Octopus.Server.Extensibility.ITSM.Core.Model;

namespace Octopus.Server.Extensibility.ITSM.Core.Precondition
{
    /// <summary>
    /// A <see cref="ITaskPrecondition"/> that requires <typeparamref name="TChangeRequest"/> is approved in the ITSM
    /// product before the task can proceed
    /// </summary>
    abstract class ItsmServerTaskPrecondition<TChangeRequest, TLicenceType, TContext> : ITaskPrecondition where TChangeRequest : CreateChangeRequest where TLicenceType : ILicenseFeature where TContext : ItsmExecutionContext
        {
            /// <summary>
            /// ConvertApprovalResult uses this injected generator to build result text. Check
            /// builds its own ItsmServerTaskStatusMessageGenerator for task log lines.
            /// </summary>
            private readonly IServerTaskStatusMessageGenerator messageGenerator;
            private readonly ISystemLog systemLog;
            private readonly IItsmExecutionAuditLogger auditLogger;
            private readonly ILicenseChecker licenseChecker;
            private readonly IExtensionConfigurationStore configStore;
            private readonly IItsmContextBuilder<TContext> contextBuilder;
            private readonly IChangeRequestResolver<TChangeRequest, TContext> changeRequestResolver;
            private readonly IApprovalService approvalService;
            private readonly IItsmProviderDescriptor providerDescriptor;
            private readonly IDocumentStore<VariableSet, VariableSetIdentifier> variableSetDocumentStore;
            private readonly ITaskLogFactory taskLogFactory;
            /// <summary>
            /// Initialise sets this from FindBestChange. The same value is also passed explicitly
            /// to logging, auditing and variable contribution.
            /// </summary>
            private Change change;

            protected ItsmServerTaskPrecondition(IServerTaskStatusMessageGenerator messageGenerator,
                ISystemLog systemLog,
                IItsmExecutionAuditLogger auditLogger,
                ILicenseChecker licenseChecker,
                IExtensionConfigurationStore configStore,
                IItsmContextBuilder<TContext> contextBuilder,
                IChangeRequestResolver<TChangeRequest, TContext> changeRequestResolver,
                IApprovalService approvalService,
                IItsmProviderDescriptor providerDescriptor,
                IDocumentStore<VariableSet, VariableSetIdentifier> variableSetDocumentStore,
                ITaskLogFactory taskLogFactory)
            {
                this.messageGenerator = messageGenerator;
                this.systemLog = systemLog;
                this.auditLogger = auditLogger;
                this.licenseChecker = licenseChecker;
                this.configStore = configStore;
                this.contextBuilder = contextBuilder;
                this.changeRequestResolver = changeRequestResolver;
                this.approvalService = approvalService;
                this.providerDescriptor = providerDescriptor;
                this.variableSetDocumentStore = variableSetDocumentStore;
                this.taskLogFactory = taskLogFactory;
            }
            /// <summary>
            /// Shown on every result, e.g. a ShortName of "X" gives "X Approval".
            /// </summary>
            public string PreconditionName => $"{providerDescriptor.ShortName} Approval";
            
            /// <summary>
            /// Initialise uses this text for both the log line and the exception. Check uses it for
            /// the Fail result.
            /// </summary>
            private string LicenseFailedPreconditionCheckResultMessage =>
                $"{providerDescriptor.FullName} Integration licence feature is missing or expired. Disable the integration, project change control or environment change control, or acquire/renew the licence prior to redeploy";

            public async Task Initialise(ServerTask task, CancellationToken cancellationToken)
            {
                // Declared outside the try so the catch can write into the block once it exists.
                // Failures before the block is created are only rethrown.
                ITaskLog? itsmTaskBlock = null;
                try
                {
                    // Tasks this precondition does not cover return without building a context,
                    // logging or auditing.
                    if (!await AppliesTo(task, cancellationToken))
                    {
                        return;
                    }

                    var context = await contextBuilder.CreateContext(task, cancellationToken);
                    if (!context.RequiresApproval)
                    {
                        // An audit entry is still written when no approval is needed, with a null
                        // change.
                        await auditLogger.CreateAuditLogEntry(context, null, cancellationToken);
                        return;
                    }

                    var taskLog = taskLogFactory.Create(task.GetCorrelationId());
                    // The block is nested in the task's own log, which is found through the task's
                    // correlation id.
                    itsmTaskBlock = taskLogFactory.CreateBlock(taskLog, $"{context.ProviderDescriptor.FullName} approval check creation");

                    // Initialisation fails only when the feature toggle is off and the licence
                    // check also fails. An enabled toggle skips the licence check entirely.
                    if (!context.IsFeatureToggleEnabled &&
                        !licenseChecker.CanUseFeature<TLicenceType>())
                    {
                        itsmTaskBlock.Write(LogCategory.Error, LicenseFailedPreconditionCheckResultMessage);
                        // The catch below rewraps this, so the final message reads "Approval
                        // initialization failed - " followed by the licence text.
                        throw new DomainException(LicenseFailedPreconditionCheckResultMessage);
                    }

                    change = await changeRequestResolver.FindBestChange(context, cancellationToken);

                    itsmTaskBlock.Write(LogCategory.Info,
                        $"Awaiting approval of change request \"{change.Description}\" with Change Number [{change.Number}]({change.Self?.ToString()})");
                    // Subclass hook to add provider-specific lines while the block is still open.
                    LogCustomDetails(itsmTaskBlock, change);

                    // The block is closed before auditing and variable contribution, so only
                    // resolution steps appear inside it.
                    taskLogFactory.Finish(itsmTaskBlock);

                    await auditLogger.CreateAuditLogEntry(context, change, cancellationToken);
                    // Runs last, so variables are written only after a change was resolved and
                    // audited.
                    await ContributeVariables(context, change, cancellationToken);
                }
                catch (Exception ex)
                {
                    itsmTaskBlock?.Write(LogCategory.Error, $"Approval initialization failed - {ex.Message}");
                    // Every exception, including the licence DomainException, is rethrown as a
                    // DomainException with the original kept as the inner exception.
                    throw new DomainException($"Approval initialization failed - {ex.Message}", ex);
                }
            }

            protected virtual void LogCustomDetails(ITaskLog block, Change change)
            {
            }

            /// <summary>
            /// Loads the execution's manifest variable set, lets the subclass change it in place,
            /// then saves it with Update. A failure in any step propagates to Initialise's catch.
            /// </summary>
            private async Task ContributeVariables(TContext context, Change change, CancellationToken ctx)
            {
                var variableSet = await variableSetDocumentStore.GetAsync(new VariableSetDatabaseId(context.Execution.ManifestVariableSetId), ctx);
                ContributeVariables(variableSet, change, context);
                await variableSetDocumentStore.Update(variableSet, ctx);
            }

            /// <summary>
            /// Subclasses add variables derived from the resolved change to the loaded set before
            /// it is saved.
            /// </summary>
            protected abstract void  ContributeVariables(VariableSet variableSet, Change change, TContext context);

            public async Task<bool> AppliesTo(ServerTask task, CancellationToken cancellationToken)
            {
                // The cheap name check runs first. AppliesToInternal, which may read
                // configuration, runs only for names in TasksThatMayRequireApproval.
                var appliesTo = ItsmExecutionContext.TasksThatMayRequireApproval.Contains(task.Name);
                if (appliesTo)
                {
                    appliesTo = await AppliesToInternal(task, cancellationToken);
                }
                return appliesTo;
            }

            /// <summary>
            /// Where Deployment CR failsafe is enabled specific servertasks are always blocked by Octopus. E.g deployment.
            /// This method must be overridden for the CR Failsafe enabled integrations.
            /// </summary>
            /// <param name="task">Octopus ServerTask that triggered this condition</param>
            protected virtual async Task<bool> AppliesToInternal(ServerTask task, CancellationToken cancellationToken)
            {
                // By default the precondition applies whenever the extension's configuration is
                // enabled.
                return await configStore.GetIsEnabledAsync(cancellationToken);
            }

            /// <summary>
            /// The system calls this method repeatedly until an approval (or denial) is received or the task gets cancelled
            /// </summary>
            public async Task<TaskPreconditionCheckResult> Check(ServerTask task, CancellationToken cancellationToken)
            {
                // Re-evaluated on every poll, so disabling the integration lets a waiting task
                // run.
                if (!await AppliesTo(task, cancellationToken))
                {
                    return TaskPreconditionCheckResult.RunNow(PreconditionName);
                }

                var context = await contextBuilder.CreateContext(task, cancellationToken);

                if (!context.RequiresApproval)
                {
                    return TaskPreconditionCheckResult.RunNow(PreconditionName);
                }

                // Same licence rule as Initialise, but reported as a Fail result instead of an
                // exception.
                if (!context.IsFeatureToggleEnabled &&
                    !licenseChecker.CanUseFeature<TLicenceType>())
                {
                    return TaskPreconditionCheckResult.Fail(LicenseFailedPreconditionCheckResultMessage, PreconditionName);
                }

                try
                {
                    // The approval is looked up by the context's server task id, not by the change
                    // stored in Initialise.
                    var approval = await approvalService.IsApproved(context.ServerTaskId, cancellationToken);

                    if (approval.Action == CanDeployResponseAction.Run)
                    {
                        // Logging is best effort. When no task log is found, the result is still
                        // converted and returned.
                        var serverTaskLog = TryGetServerTaskLog(task);

                        if (serverTaskLog != null)
                        {
                            var subtaskLog =
                                taskLogFactory.CreateBlock(serverTaskLog,
                                    $"{context.ProviderDescriptor.FullName} approval check");

                            // This local generator shadows the injected field and is used only for
                            // the plain-text log line.
                            var messageGenerator = new ItsmServerTaskStatusMessageGenerator();
                            var message = messageGenerator.Generate(approval);
                            // If the generator returns no message, a fixed approved text is
                            // written instead.
                            subtaskLog.Write(LogCategory.Info, message.Message ?? "Approval check approved");
                            taskLogFactory.Finish(subtaskLog);
                        }
                    }
                    else if (approval.Action == CanDeployResponseAction.Terminate)
                    {
                        var serverTaskLog = TryGetServerTaskLog(task);

                        if (serverTaskLog != null)
                        {
                            var subtaskLog =
                                taskLogFactory.CreateBlock(serverTaskLog,
                                    $"{context.ProviderDescriptor.FullName} approval check implementation");

                            var messageGenerator = new ItsmServerTaskStatusMessageGenerator();
                            var message = messageGenerator.Generate(approval);
                            // A missing message falls back to a fixed terminated text.
                            subtaskLog.Error(message?.Message ?? "Approval check was terminated");
                        }
                    }

                    // Conversion is inside the try, so an exception from the injected generator
                    // also ends in the Fail result below.
                    return ConvertApprovalResult(approval);
                }
                catch (Exception ex)
                {
                    // The full exception goes to the system log. The task log gets only the
                    // message text.
                    systemLog.Error(ex);

                    var serverTaskLog = TryGetServerTaskLog(task);
                    if (serverTaskLog != null)
                    {
                        var approvalLog =
                            taskLogFactory.CreateBlock(serverTaskLog,
                                $"{context.ProviderDescriptor.FullName} approval check implementation");
                        approvalLog.Error($"Approval check failed - {ex.Message}");
                    }

                    // Returning Fail instead of throwing reports the failure through the
                    // precondition result.
                    return TaskPreconditionCheckResult.Fail($"Approval check failed - {ex.Message}", PreconditionName);
                }
            }

            /// <summary>
            /// Run returns RunNow without the generated text. Terminate becomes Fail and Wait
            /// becomes Wait, both carrying the generated message. Any other action fails with a
            /// fixed text.
            /// </summary>
            private TaskPreconditionCheckResult ConvertApprovalResult(ApprovalCheckResult approval)
            {
                var message = messageGenerator.Generate(approval);
                switch (approval.Action)
                {
                    case CanDeployResponseAction.Run:
                    {
                        return TaskPreconditionCheckResult.RunNow(PreconditionName);
                    }
                    case CanDeployResponseAction.Terminate:
                    {
                        return TaskPreconditionCheckResult.Fail(message.Message, PreconditionName);
                    }
                    case CanDeployResponseAction.Wait:
                    {
                        return TaskPreconditionCheckResult.Wait(message.Message, PreconditionName);
                    }
                    default:
                    {
                        return TaskPreconditionCheckResult.Fail("Unknown action response received", PreconditionName);
                    }
                }
            }

            private ITaskLog? TryGetServerTaskLog(ServerTask task)
            {
                // A task with a blank id has no log to look up, so null is returned without
                // calling the factory.
                if (string.IsNullOrWhiteSpace(task.Id))
                {
                    return null;
                }

                try
                {
                    return taskLogFactory.Get(task.GetCorrelationId());
                }
                catch (Exception)
                {
                    // Any lookup error is treated as "no log", so logging problems never change
                    // the check's outcome.
                    return null;
                }
            }
        }
}
