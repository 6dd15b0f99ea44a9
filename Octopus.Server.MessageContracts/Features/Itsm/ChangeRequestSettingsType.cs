namespace Octopus.Server.MessageContracts.Features.Itsm;

/// <summary>The ITSM provider that a change request setting of an execution is for.</summary>
public enum ChangeRequestSettingsType
{
    ServiceNowSetting,
    JiraServiceManagement
}
