/*
 * Builds text descriptions of deployments and runbook runs for change requests. The short
 * description is left to the context itself. Both event methods share one builder, which starts
 * with the execution description and an event phrase. It then lists the project, the environment,
 * the version when there is a release, the deployer, any non-blank release notes and the target
 * machine names. Each event enum maps to a fixed phrase, and any unlisted value falls back to its
 * enum name.
 */
using System.Linq;
using System.Text;
using Octopus.Core.Features.Runbooks.MessageContracts;
using Octopus.Server.Extensibility.ITSM.Core.Precondition;
using Octopus.Server.MessageContracts.Features.Projects.Releases.Deployments;
using Octopus.Variables.Special;

namespace Octopus.Server.Extensibility.ITSM.Core;

public class ChangeDescriptionGenerator : IChangeDescriptionGenerator
{
    public string GenerateShortDescription(ItsmExecutionContext context)
    {
        return context.GenerateShortDescription();
    }
    
    public string GenerateDeploymentEventDescription(ItsmExecutionContext context, DeploymentEventType eventType)
    {
        return GenerateExecutionDescription(context, GetDeploymentEventDescription(eventType));
    }

    public string GenerateRunbookRunEventDescription(ItsmExecutionContext context, RunbookRunEventType eventType)
    {
        return GenerateExecutionDescription(context, GetRunbookRunEventTypeDescription(eventType));
    }

    static string GenerateExecutionDescription(ItsmExecutionContext context, string eventTypeDescription)
    {
        // The trailing space joins the execution description and the event phrase on one first
        // line, such as "<execution description> completed successfully".
        var description = new StringBuilder($"{context.ExecutionDescription} ");
        description.AppendLine(eventTypeDescription);

        description.AppendLine($"Project: {context.Project.Name}");

        description.AppendLine($"Environment: {context.Environment.Name}");

        // With no release, the Version line is left out, and the Release Notes line is too.
        if (context.Release is not null)
        {
            description.AppendLine($"Version: {context.Release.Version}");
        }

        description.AppendLine($"Deployed by: {context.Execution.DeployedBy}");

        // Notes that are empty or only whitespace are skipped, so no empty "Release Notes:" line
        // appears.
        if (context.Release is not null && !string.IsNullOrWhiteSpace(context.Release.ReleaseNotes)) 
            description.AppendLine($"Release Notes: {context.Release.ReleaseNotes}");

        //add target names
        var targetVariables = context.VariableSet?.Variables
            .Where(x => x.Name == SpecialVariables.Machine.Name)
            .ToList();

        // The list is null when the context has no variable set. Otherwise each variable named as
        // the machine name becomes one "- value" line in variable order, and duplicates are kept.
        if (targetVariables is not null && targetVariables.Any())
        {
            description.AppendLine($"Targets:");
            foreach (var mV in targetVariables)
            {
                description.AppendLine($"- {mV.Value}");
            }
        }

        return description.ToString();
    }

    /// <summary>
    /// Unlisted event types are written with their enum name, so new members still produce text,
    /// though not a friendly phrase.
    /// </summary>
    static string GetDeploymentEventDescription(DeploymentEventType eventType)
    {
        return eventType switch
        {
            DeploymentEventType.Started => "started",
            DeploymentEventType.Completed => "completed successfully",
            DeploymentEventType.Failed => "failed",
            DeploymentEventType.Resumed => "resumed",
            DeploymentEventType.RequiresManualIntervention => "requires manual intervention",
            DeploymentEventType.FailedWithGuidedGuidance => "failed with guidance",
            _ => eventType.ToString()
        };
    }

    static string GetRunbookRunEventTypeDescription(RunbookRunEventType eventType)
    {
        return eventType switch
        {
            RunbookRunEventType.Started => "started",
            RunbookRunEventType.Completed => "completed successfully",
            RunbookRunEventType.Failed => "failed",
            RunbookRunEventType.Resumed => "resumed",
            _ => eventType.ToString()
        };
    }

    /// <summary>
    /// Wraps the text in double quotes without escaping quotes inside it; a null argument gives two
    /// adjacent quotes, because string concatenation treats null as empty.
    /// </summary>
    public string Quote(string s)
    {
        return "\"" + s + "\"";
    }
}
