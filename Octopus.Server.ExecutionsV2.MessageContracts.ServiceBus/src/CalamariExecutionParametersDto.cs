/*
 * Carries every input for one Calamari run: flavour and command, deployment tool ids, platform
 * constraint, arguments, script files with content, extra variables, optional container details
 * and script isolation settings. The constructor assigns each value without validation or copying,
 * so the lists and the ExtraVariables array stay shared with the caller. Unlike the read-only
 * lists, ExtraVariables can also be changed in place through this object.
 */
using System;
using System.Collections.Generic;
using Octopus.Server.Extensibility.Sashimi.Server.Contracts;
using Octopus.Server.Extensibility.Sashimi.Server.Contracts.Calamari;
using Octopus.Server.Extensibility.Sashimi.Server.Contracts.CommandBuilders;
using Octopus.Server.Extensibility.Sashimi.Server.Contracts.DeploymentTools;
using Octopus.Server.Extensibility.Sashimi.Server.Contracts.ScriptFileSpec;
using Octopus.Tentacle.Contracts;
using Octopus.Variables;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus;

public class CalamariExecutionParametersDto
{
  public CalamariExecutionParametersDto(CalamariFlavour calamariFlavour,
    string calamariCommand,
    IReadOnlyList<DeploymentToolId> deploymentToolIds,
    CalamariPlatformConstraint calamariPlatformConstraint,
    IReadOnlyList<CalamariArgumentV2Dto> calamariArguments,
    IReadOnlyList<ScriptFileWithContent> files,
    VariableDeclaration[] extraVariables,
    string isolationMutexName,
    ActionContainerDetailsDto? actionContainerDetails,
    ScriptIsolationLevel scriptIsolationLevel,
    TimeSpan? isolationMutexTimeout)
  {
    CalamariFlavour = calamariFlavour;
    CalamariCommand = calamariCommand;
    DeploymentToolIds = deploymentToolIds;
    CalamariPlatformConstraint = calamariPlatformConstraint;
    CalamariArguments = calamariArguments;
    Files = files;
    ExtraVariables = extraVariables;
    IsolationMutexName = isolationMutexName;
    // Null when no container details were supplied; read Image, Feed or Options only after
    // checking for null.
    ActionContainerDetails = actionContainerDetails;
    ScriptIsolationLevel = scriptIsolationLevel;
    // A null IsolationMutexTimeout means no timeout was given; IsolationMutexName is a required
    // string, but an empty one is not rejected.
    IsolationMutexTimeout = isolationMutexTimeout;
  }

  public CalamariFlavour CalamariFlavour { get; }
  public string CalamariCommand { get; }
  public IReadOnlyList<DeploymentToolId> DeploymentToolIds { get; }
  public CalamariPlatformConstraint CalamariPlatformConstraint { get; }
  public IReadOnlyList<CalamariArgumentV2Dto> CalamariArguments { get; }
  public IReadOnlyList<ScriptFileWithContent> Files { get; }
  public VariableDeclaration[] ExtraVariables { get; }
  public TimeSpan? IsolationMutexTimeout { get; }
  public string IsolationMutexName { get; }
  public ActionContainerDetailsDto? ActionContainerDetails { get; }
  public ScriptIsolationLevel ScriptIsolationLevel { get; }
}
