/*
 * Preview of what a deployment would run: the steps, an optional form and the guided-failure
 * default. StepsToExecute starts as an empty list.
 */
using System.Collections.Generic;
using Octopus.Server.MessageContracts.Features.Forms;

namespace Octopus.Server.MessageContracts.Features.Projects.Releases.Deployments;

public class DeploymentPreviewResource
{
    public List<DeploymentTemplateStep> StepsToExecute { get; init; } = new();
    public Form? Form { get; init; }
    public bool UseGuidedFailureModeByDefault { get; init; }
}
