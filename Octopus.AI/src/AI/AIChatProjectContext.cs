/*
 * Holds the space, optional project, Git ref and process steps for an AI chat, and GetMetadata
 * turns them into a short instruction preamble followed by an XML-like OctopusContext block. The
 * Space element is always written. The Project, GitRef and process elements are written only when
 * their values are present, so callers can fill in as much context as they have.
 */
using System.Collections.Generic;
using Octopus.Server.MessageContracts.Features.Projects;
using Octopus.Server.MessageContracts.Features.Spaces;
using Octopus.Server.MessageContracts.Git;

namespace Octopus.AI;

public class AIChatProjectContext
{
    /// <summary>
    /// Required, so every object initializer must set it; GetMetadata reads SpaceId.Value without a
    /// null check.
    /// </summary>
    public required SpaceId SpaceId { get; set; }
    public required string SpaceName { get; set; }
    /// <summary>
    /// Left null when the chat is not tied to a project; GetMetadata then omits the whole Project
    /// element.
    /// </summary>
    public ProjectId ProjectId { get; set; }
    public string ProjectName { get; set; }
    public GitRef GitRef { get; set; }
    /// <summary>
    /// Starts as an empty list so the Count check in GetMetadata works when no steps were added; an
    /// empty list writes no process element.
    /// </summary>
    public List<DeploymentStepInfo> Steps { get; set; } = [];
    /// <summary>
    /// Switches the process tag name and allows RunbookName to be written; it has no other effect.
    /// </summary>
    public bool IsRunbookContext { get; set; }
    public string RunbookName { get; set; }

    public string GetMetadata()
    {
        var metadata = new System.Text.StringBuilder();
        
        metadata.AppendLine("Here is useful information about the current Octopus context:");
        metadata.AppendLine();
        metadata.AppendLine("IMPORTANT: When providing navigation instructions, use the actual project name below (not placeholders like 'ReplaceWithProjectName' or 'Project').");
        metadata.AppendLine();
        metadata.AppendLine("<OctopusContext>");
        metadata.AppendLine("  <Space>");
        metadata.AppendLine($"    <Id>{SpaceId.Value}</Id>");
        // SpaceName is required but can still be assigned null, which renders as "Unknown".
        metadata.AppendLine($"    <Name>{SpaceName ?? "Unknown"}</Name>");
        metadata.AppendLine("  </Space>");

        if (ProjectId != null)
        {
            metadata.AppendLine("  <Project>");
            metadata.AppendLine($"    <Id>{ProjectId.Value}</Id>");
            metadata.AppendLine($"    <Name>{ProjectName ?? "Unknown"}</Name>");
            metadata.AppendLine($"    <Note>This project name appears as a top-level navigation item in the UI.</Note>");
            metadata.AppendLine("  </Project>");
        }

        if (GitRef != null)
        {
            // Written through GitRef's own ToString, inside a single element.
            metadata.AppendLine($"  <GitRef>{GitRef}</GitRef>");
        }

        // For example, IsRunbookContext = true with two steps gives <RunbookProcess> wrapping two
        // <Step> elements.
        var processTagName = IsRunbookContext ? "RunbookProcess" : "DeploymentProcess";
        
        // With no steps, nothing is written for the process, and RunbookName is dropped even in
        // runbook context.
        if (Steps.Count > 0)
        {
            metadata.AppendLine($"  <{processTagName}>");
            
            // Add runbook name if in runbook context
            if (IsRunbookContext && !string.IsNullOrEmpty(RunbookName))
            {
                metadata.AppendLine($"    <RunbookName>{RunbookName}</RunbookName>");
            }
            
            foreach (var step in Steps)
            {
                metadata.AppendLine("    <Step>");
                metadata.AppendLine($"      <Name>{step.Name}</Name>");
                metadata.AppendLine($"      <Type>{step.Type}</Type>");
                metadata.AppendLine("      <Actions>");
                // A step with no actions still gets an empty Actions element.
                foreach (var action in step.Actions)
                {
                    metadata.AppendLine("        <Action>");
                    metadata.AppendLine($"          <Name>{action.Name}</Name>");
                    metadata.AppendLine($"          <Type>{action.ActionType}</Type>");
                    metadata.AppendLine("        </Action>");
                }
                metadata.AppendLine("      </Actions>");
                metadata.AppendLine("    </Step>");
            }
            metadata.AppendLine($"  </{processTagName}>");
        }

        metadata.AppendLine("</OctopusContext>");
        
        return metadata.ToString();
    }
}

public class DeploymentStepInfo
{
    public string Name { get; set; } = string.Empty;
    public string Type { get; set; } = string.Empty;
    public List<DeploymentActionInfo> Actions { get; set; } = [];
}

public class DeploymentActionInfo
{
    public string Name { get; set; } = string.Empty;
    public string ActionType { get; set; } = string.Empty;
}
