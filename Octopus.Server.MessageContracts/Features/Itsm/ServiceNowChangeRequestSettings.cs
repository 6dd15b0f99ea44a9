namespace Octopus.Server.MessageContracts.Features.Itsm;

/// <summary>The ServiceNow change request given with an execution: an existing change's number, or an emergency change.</summary>
public class ServiceNowChangeRequestSettings : ChangeRequestSettings
{
    public override ChangeRequestSettingsType Type => ChangeRequestSettingsType.ServiceNowSetting;
    public string? ChangeRequestNumber { get; set; }
    public bool IsEmergencyChange { get; set; }
}
