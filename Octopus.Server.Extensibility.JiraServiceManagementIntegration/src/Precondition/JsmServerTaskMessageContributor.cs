/*
 * Binds the generic ITSM task message contributor to the JSM context. It passes the configuration
 * store, context builder, approval service, message generator and system log straight to the base
 * class, and adds no members of its own.
 */
using Octopus.Diagnostics;
using Octopus.Server.Extensibility.ITSM.Core.Precondition;
using Octopus.Server.Extensibility.JiraServiceManagementIntegration.Configuration;

namespace Octopus.Server.Extensibility.JiraServiceManagementIntegration.Precondition;

internal class JsmServerTaskMessageContributor : ItsmServerTaskMessageContributor<JsmContext>
{
    public JsmServerTaskMessageContributor(
        IJiraServiceManagementIntegrationConfigurationStore configStore,
        IItsmContextBuilder<JsmContext> contextBuilder,
        IJsmApprovalService approvalService,
        IServerTaskStatusMessageGenerator messageGenerator,
        ISystemLog systemLog) : base(configStore, contextBuilder, approvalService, messageGenerator, systemLog)
    {
    }
}
