/*
 * Binds the generic ITSM server task precondition to JSM change requests, the JSM license and the
 * JSM context, forwarding each dependency to the base in the order its constructor expects. Its
 * one override writes the resolved change's number and id into the variable set. When the context
 * carries connection parameters, it also writes the connection id, name, base URL, username and
 * token, so later execution steps can read them.
 */
using Octopus.Core.Features.Licensing;
using Octopus.Core.Model.ServerTaskApproval;
using Octopus.Core.Model.Variables;
using Octopus.Core.Persistence;
using Octopus.Diagnostics;
using Octopus.Server.Extensibility.HostServices.Diagnostics;
using Octopus.Server.Extensibility.ITSM.Core.Precondition;
using Octopus.Server.Extensibility.JiraServiceManagementIntegration.Configuration;
using Octopus.Server.Extensibility.JiraServiceManagementIntegration.License;
using Octopus.Server.Extensibility.JiraServiceManagementIntegration.Model;

namespace Octopus.Server.Extensibility.JiraServiceManagementIntegration.Precondition;

internal class JsmServerTaskPrecondition : ItsmServerTaskPrecondition<JsmCreateChangeRequest, JsmLicense, JsmContext>
{
    public JsmServerTaskPrecondition(IItsmContextBuilder<JsmContext> contextBuilder,
        IJiraServiceManagementIntegrationConfigurationStore configStore,
        ILicenseChecker licenseChecker,
        IItsmExecutionAuditLogger auditLogger,
        ISystemLog systemLog,
        IServerTaskStatusMessageGenerator messageGenerator,
        IChangeRequestResolver<JsmCreateChangeRequest, JsmContext> changeRequestResolver,
        IJsmApprovalService approvalService,
        JsmProviderDescriptor providerDescriptor,
        IDocumentStore<VariableSet, VariableSetIdentifier> variableSetDocumentStore,
        ITaskLogFactory taskLogFactory) : base(
        messageGenerator,
        systemLog,
        auditLogger,
        licenseChecker,
        configStore,
        contextBuilder,
        changeRequestResolver,
        approvalService,
        providerDescriptor,
        variableSetDocumentStore,
        taskLogFactory)
    {
    }

    protected override void ContributeVariables(VariableSet variableSet, Change change, JsmContext context)
    {
        // Set JSM specific variables
        variableSet.AddOrReplaceVariable(SpecialVariables.ChangeRequestNumber, change.Number);
        // When the change came from the mapper's ToChange, Number holds the issue key and Id holds
        // the issue id.
        variableSet.AddOrReplaceVariable(SpecialVariables.ChangeRequestId, change.Id);

        // Set Connection Parameters
        if (context.ConnectionParameters is not null)
        {
            variableSet.AddOrReplaceVariable(SpecialVariables.ConnectionParameters.Id,
                context.ConnectionParameters.Id);
            variableSet.AddOrReplaceVariable(SpecialVariables.ConnectionParameters.Name,
                context.ConnectionParameters.ConnectionName);
            variableSet.AddOrReplaceVariable(SpecialVariables.ConnectionParameters.BaseUrl,
                context.ConnectionParameters.BaseUrl);
            variableSet.AddOrReplaceVariable(SpecialVariables.ConnectionParameters.Username,
                context.ConnectionParameters.Username);
            // The token may be null here. The extra true argument is passed only for this
            // variable, which sets the token apart from the other connection values.
            variableSet.AddOrReplaceVariable(SpecialVariables.ConnectionParameters.Token,
                context.ConnectionParameters.Token?.Value, true);
        }
    }
}
