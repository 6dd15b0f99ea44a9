/*
 * Plugs ServiceNow into the generic ITSM server task precondition. It forwards every dependency to
 * the base constructor and overrides only the variable contribution step. ContributeVariables
 * writes the change number and id into the given variable set. When the context has connection
 * parameters, it also writes the connection id, name, base URL, OAuth client id and username, plus
 * the OAuth client secret and password. Only those last two are passed with an extra true
 * argument.
 */
using Octopus.Core.Features.Licensing;
using Octopus.Core.Model.ServerTaskApproval;
using Octopus.Core.Model.Variables;
using Octopus.Core.Persistence;
using Octopus.Diagnostics;
using Octopus.Server.Extensibility.HostServices.Diagnostics;
using Octopus.Server.Extensibility.ITSM.Core;
using Octopus.Server.Extensibility.ITSM.Core.Precondition;
using Octopus.Server.Extensibility.ServiceNowIntegration.Configuration;
using Octopus.Server.Extensibility.ServiceNowIntegration.Domain;
using Octopus.Server.Extensibility.ServiceNowIntegration.License;
using Octopus.Server.Extensibility.ServiceNowIntegration.Model;

namespace Octopus.Server.Extensibility.ServiceNowIntegration.Precondition
{
    class ServiceNowTaskPrecondition : ItsmServerTaskPrecondition<ServiceNowCreateChangeRequest, ServiceNowLicense, ServiceNowContext>
    {
        public ServiceNowTaskPrecondition(IItsmContextBuilder<ServiceNowContext> contextBuilder, IServiceNowIntegrationConfigurationStore configStore,
            ILicenseChecker licenseChecker, IItsmExecutionAuditLogger auditLogger, ISystemLog systemLog,
            IServerTaskStatusMessageGenerator messageGenerator, IChangeRequestResolver<ServiceNowCreateChangeRequest, ServiceNowContext> changeRequestResolver,
            IServiceNowApprovalService approvalService, ServiceNowProviderDescriptor providerDescriptor,
            IDocumentStore<VariableSet, VariableSetIdentifier> variableSetDocumentStore, ITaskLogFactory taskLogFactory)
            : base(messageGenerator, systemLog, auditLogger, licenseChecker, configStore, contextBuilder, changeRequestResolver,
            approvalService, providerDescriptor, variableSetDocumentStore, taskLogFactory)
        {
        }

        /// <summary>
        /// The change number and id are always written; the connection variables are written only
        /// when connection parameters exist.
        /// </summary>
        protected override void ContributeVariables(VariableSet variableSet, Change change, ServiceNowContext context)
        {
            variableSet.AddOrReplaceVariable(SpecialVariables.ChangeRequestNumber, change.Number);
            variableSet.AddOrReplaceVariable(SpecialVariables.ChangeRequestId, change.Id);

            // Without connection parameters, none of the seven connection variables are set here,
            // and any existing entries are left as they are.
            if (context.ConnectionParameters != null)
            {
                variableSet.AddOrReplaceVariable(SpecialVariables.ConnectionParameters.Id, context.ConnectionParameters.Id);
                variableSet.AddOrReplaceVariable(SpecialVariables.ConnectionParameters.Name, context.ConnectionParameters.ConnectionName);
                variableSet.AddOrReplaceVariable(SpecialVariables.ConnectionParameters.BaseUrl, context.ConnectionParameters.BaseUrl);
                variableSet.AddOrReplaceVariable(SpecialVariables.ConnectionParameters.OAuthClientId, context.ConnectionParameters.OAuthClientId);
                // The null-conditional yields null when no secret is stored, so null is written
                // instead of throwing.
                variableSet.AddOrReplaceVariable(SpecialVariables.ConnectionParameters.OauthClientSecret, context.ConnectionParameters.OAuthClientSecret?.Value, true);
                variableSet.AddOrReplaceVariable(SpecialVariables.ConnectionParameters.Username, context.ConnectionParameters.Username);
                // The password uses the same null-conditional and extra true argument as the
                // client secret.
                variableSet.AddOrReplaceVariable(SpecialVariables.ConnectionParameters.Password, context.ConnectionParameters.UserPassword?.Value, true);
            }
        }
    }
}
