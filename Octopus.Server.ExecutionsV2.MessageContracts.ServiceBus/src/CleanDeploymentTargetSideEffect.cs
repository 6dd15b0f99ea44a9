/*
 * Side effect command to clean a deployment target under a retention policy. It exposes its
 * process and step execution ids through IHaveProcessExecutionId and IHaveStepExecutionId. It also
 * carries a retention policy execution id, the target machine, the policy set string, a retention
 * period given as a unit plus a quantity to keep, and the task log correlation id. Unlike the
 * machine side effects, it implements ISideEffect and ICommand directly.
 */
using NServiceBus;
using Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.TinyType;
using Octopus.Server.MessageContracts;
using Octopus.Server.MessageContracts.Diagnostics;
using Octopus.Server.MessageContracts.Features.Machines;
using Octopus.ServiceBus.Abstractions;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus;

public class CleanDeploymentTargetSideEffect : ISideEffect, ICommand, IHaveProcessExecutionId, IHaveStepExecutionId
{
  public CleanDeploymentTargetSideEffect(
    ProcessExecutionId processExecutionId,
    StepExecutionId stepExecutionId,
    RetentionPolicyExecutionId retentionPolicyExecutionId,
    MachineId deploymentTargetId,
    string retentionPolicySet,
    RetentionUnit retentionPeriodUnit,
    int retentionPeriodQuantityToKeep,
    CorrelationId taskLogCorrelationId)
  {
    ProcessExecutionId = processExecutionId;
    StepExecutionId = stepExecutionId;
    RetentionPolicyExecutionId = retentionPolicyExecutionId;
    DeploymentTargetId = deploymentTargetId;
    RetentionPolicySet = retentionPolicySet;
    RetentionPeriodUnit = retentionPeriodUnit;
    // The quantity is a plain int read together with the unit and is not range-checked, so zero or
    // negative values reach the handler unchanged.
    RetentionPeriodQuantityToKeep = retentionPeriodQuantityToKeep;
    TaskLogCorrelationId = taskLogCorrelationId;
  }

  public ProcessExecutionId ProcessExecutionId { get; }
  public StepExecutionId StepExecutionId { get; }
  public RetentionPolicyExecutionId RetentionPolicyExecutionId { get; }
  public MachineId DeploymentTargetId { get; }
  public string RetentionPolicySet { get; }
  public RetentionUnit RetentionPeriodUnit { get; }
  public int RetentionPeriodQuantityToKeep { get; }
  public CorrelationId TaskLogCorrelationId { get; }
}
