/*
 * Binds the generic ITSM server task message contributor to the ServiceNow context. It passes the
 * configuration store, context builder, approval service, message generator and system log
 * straight to the base constructor and adds no behaviour of its own.
 */
using Octopus.Diagnostics;
using Octopus.Server.Extensibility.ITSM.Core;
using Octopus.Server.Extensibility.ITSM.Core.Precondition;
using Octopus.Server.Extensibility.ServiceNowIntegration.Configuration;
using Octopus.Server.Extensibility.ServiceNowIntegration.Domain;

namespace Octopus.Server.Extensibility.ServiceNowIntegration.Precondition
{
    class ServiceNowServerTaskMessageContributor : ItsmServerTaskMessageContributor<ServiceNowContext>
    {
        public ServiceNowServerTaskMessageContributor(IServiceNowIntegrationConfigurationStore configStore,
            IItsmContextBuilder<ServiceNowContext> contextBuilder, IServiceNowApprovalService approvalService,
            IServerTaskStatusMessageGenerator messageGenerator, ISystemLog systemLog)
            : base(configStore, contextBuilder, approvalService, messageGenerator, systemLog)
        {}
    }
}
