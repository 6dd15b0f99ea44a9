/*
 * Jira Service Management settings for an execution; Type is fixed by the class so callers can
 * switch on it without a type test, and IssueNumber may be null.
 */
namespace Octopus.Server.MessageContracts.Features.Itsm;

public class JiraServiceManagementChangeRequestSettings : ChangeRequestSettings
{
    public override ChangeRequestSettingsType Type => ChangeRequestSettingsType.JiraServiceManagement;
    public string? IssueNumber { get; set; }
}
