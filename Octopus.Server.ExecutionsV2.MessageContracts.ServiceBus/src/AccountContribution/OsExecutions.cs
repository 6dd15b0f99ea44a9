/*
 * Defines the message contracts for requesting OIDC tokens for several accounts in one batch. One
 * side effect carries an array of per-account requests. Two events report the outcome: one returns
 * an array of per-request results, and the other returns a single error message for the whole
 * batch. All three messages carry the same four execution ids. The interfaces they implement
 * expose the process, step and machine ids to code that works only against those interfaces. A
 * request and its result share nothing but the string Key.
 */
using System.Collections.Generic;
using System.Linq;
using NServiceBus;
using Octopus.Data.Model;
using Octopus.ServiceBus.Abstractions;
using Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.TinyType;
using Octopus.Server.MessageContracts;
using Octopus.Server.MessageContracts.Features.DeploymentEnvironments;
using Octopus.Server.MessageContracts.Features.Projects;
using Octopus.Server.MessageContracts.Features.Spaces;
using Octopus.Server.MessageContracts.Features.Tenants;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.AccountContribution
{
    /// <summary>
    /// Request OIDC tokens for multiple accounts in a single SideEffect.
    /// </summary>
    public class RequestOidcTokensSideEffect : ISideEffect, IHaveProcessExecutionId, IHaveStepExecutionId, ICanHaveMachineExecutionId
    {
        /// <summary>
        /// Stores each argument as given, with no null or length checks. The array reference itself
        /// is kept, so later changes the caller makes to it show through OidcTokenRequests.
        /// </summary>
        public RequestOidcTokensSideEffect(
            ProcessExecutionId processExecutionId,
            MachineExecutionId machineExecutionId,
            StepExecutionId stepExecutionId,
            ActionExecutionId actionExecutionId,
            OidcTokenRequestDto[] oidcTokenRequests)
        {
            ProcessExecutionId = processExecutionId;
            MachineExecutionId = machineExecutionId;
            StepExecutionId = stepExecutionId;
            ActionExecutionId = actionExecutionId;
            OidcTokenRequests = oidcTokenRequests;
        }

        public ProcessExecutionId ProcessExecutionId { get; }
        public MachineExecutionId MachineExecutionId { get; }
        public StepExecutionId StepExecutionId { get; }
        public ActionExecutionId ActionExecutionId { get; }
        /// <summary>
        /// Holds one entry per account whose token is wanted; nothing here rejects an empty or null
        /// array.
        /// </summary>
        public OidcTokenRequestDto[] OidcTokenRequests { get; }

    }
    
    /// <summary>
    /// The result of generating OIDC tokens for a multiple accounts.
    /// </summary>
    [MessageContract]
    public class OidcTokensGeneratedServiceBusEvent : IEvent, IHaveProcessExecutionId, IHaveStepExecutionId, ICanHaveMachineExecutionId
    {
        /// <summary>
        /// Assigns its arguments unchanged, like the side effect's constructor, so the results
        /// array is shared with the caller.
        /// </summary>
        public OidcTokensGeneratedServiceBusEvent(
            ProcessExecutionId processExecutionId,
            MachineExecutionId machineExecutionId,
            StepExecutionId stepExecutionId,
            ActionExecutionId actionExecutionId,
            OidcTokenRequestResultDto[] oidcTokenRequestResults)
        {
            ProcessExecutionId = processExecutionId;
            MachineExecutionId = machineExecutionId;
            StepExecutionId = stepExecutionId;
            ActionExecutionId = actionExecutionId;
            OidcTokenRequestResults = oidcTokenRequestResults;
        }
        
        public ProcessExecutionId ProcessExecutionId { get; }
        public MachineExecutionId MachineExecutionId { get; }
        public StepExecutionId StepExecutionId { get; }
        public ActionExecutionId ActionExecutionId { get; }
         /// <summary>
         /// Each result carries the Key of the request it answers; nothing here checks that every
         /// request has a result.
         /// </summary>
         public OidcTokenRequestResultDto[] OidcTokenRequestResults { get; }
    }

    /// <summary>
    /// The result of generating an OIDC token for a multiple accounts.
    /// </summary>
    [MessageContract]
    public class OidcTokenGenerationFailedServiceBusEvent : IEvent, IHaveProcessExecutionId, IHaveStepExecutionId, ICanHaveMachineExecutionId
    {
        /// <summary>
        /// Reports failure for the whole batch through one error message, not one per request.
        /// </summary>
        public OidcTokenGenerationFailedServiceBusEvent(
            ProcessExecutionId processExecutionId,
            MachineExecutionId machineExecutionId,
            StepExecutionId stepExecutionId,
            ActionExecutionId actionExecutionId,
            SensitiveString errorMessage)
        {
            ProcessExecutionId = processExecutionId;
            MachineExecutionId = machineExecutionId;
            StepExecutionId = stepExecutionId;
            ActionExecutionId = actionExecutionId;
            ErrorMessage = errorMessage;
        }

        public ProcessExecutionId ProcessExecutionId { get; }
        public MachineExecutionId MachineExecutionId { get; }
        public StepExecutionId StepExecutionId { get; }
        public ActionExecutionId ActionExecutionId { get; }
        /// <summary>
        /// Held as a SensitiveString, like the tokens on success, rather than as a plain string.
        /// </summary>
        public SensitiveString ErrorMessage { get; }
    }
    
    /// <summary>
    /// The request for an OIDC token from a multiple accounts.
    /// </summary>
    public class OidcTokenRequestDto
    {
        /// <summary>
        /// customClaims is the only optional parameter; every other value must be supplied, and
        /// none is null-checked.
        /// </summary>
        public OidcTokenRequestDto(
            string key, 
            string accountId,
            bool isPlatformHubAccount,
            SpaceId spaceId,
            ProjectId projectId,
            DeploymentEnvironmentId environmentId,
            TenantId tenantId,
            ExecutionType executionType,
            ExecutionSnapshotId executionSnapshotId,
            ExecutionOwnerId executionOwnerId,
            Dictionary<string, string>? customClaims = null)
        {
            Key = key;
            AccountId = accountId;
            IsPlatformHubAccount = isPlatformHubAccount;
            SpaceId = spaceId;
            ProjectId = projectId;
            EnvironmentId = environmentId;
            TenantId = tenantId;
            ExecutionType = executionType;
            ExecutionSnapshotId = executionSnapshotId;
            ExecutionOwnerId = executionOwnerId;
            // Replaces a null argument with a new empty dictionary, so CustomClaims is never null
            // after construction. A non-null dictionary is stored by reference and stays shared
            // with the caller.
            CustomClaims = customClaims ?? new Dictionary<string, string>();
        }

        public string Key { get; }
        public string AccountId { get; }
        public bool IsPlatformHubAccount { get; }
        public SpaceId SpaceId { get; }
        public ProjectId ProjectId { get; }
        public DeploymentEnvironmentId EnvironmentId { get; }
        public TenantId TenantId { get; }
        public ExecutionType ExecutionType { get; }
        public ExecutionSnapshotId ExecutionSnapshotId { get; }
        public ExecutionOwnerId ExecutionOwnerId { get; }
        public Dictionary<string,string> CustomClaims { get; }
    }

    /// <summary>
    /// The result of generating an OIDC token from multiple accounts.
    /// </summary>
    public class OidcTokenRequestResultDto
    {
        /// <summary>
        /// Assigns Key last; the order has no effect, because each line only sets an independent
        /// get-only property.
        /// </summary>
        public OidcTokenRequestResultDto(
            string key,
            SensitiveString token,
            SensitiveString warningMessage,
            SensitiveString[] verboseDetails)
        {
            Token = token;
            WarningMessage = warningMessage;
            VerboseDetails = verboseDetails;
            Key = key;
        }

        public string Key { get; }

        public SensitiveString Token { get; }
        public SensitiveString WarningMessage { get; }
        /// <summary>
        /// Stored exactly as passed; it is not copied and has no null check.
        /// </summary>
        public SensitiveString[] VerboseDetails { get; }
        
    }
}
