using System;

namespace Octopus.Variables
{
    /// <summary>
    /// The ScopeField enumeration specifies a dimension that a variable can be scoped to.
    /// Variables can be scoped to specific environments, roles, actions, target machines, etc.
    /// Variable scoping allows a variable to have different values for different situations.
    /// The ScopeField defines the dimensions in which we may select a value for the current situation.
    /// </summary>
    public enum ScopeField
    {
        /// <summary>
        /// Members carry implicit ordinal values; inserting or reordering them changes the numbers
        /// of every later member, which breaks anything stored or compared as an integer.
        /// </summary>
        Project,
        Environment,
        Machine,
        Role,
        TargetRole,
        Action,
        User,
        Trigger,
        ParentDeployment,
        Private,
        Channel,
        TenantTag,
        Tenant,
        ProcessOwner,
        ProjectTemplate,
        TemplatedProject,
        ProcessTemplateStep,
        Step,
        MachineRole,
        AzureCloudServiceName,
        Slot,
        Runbook
    }
}
