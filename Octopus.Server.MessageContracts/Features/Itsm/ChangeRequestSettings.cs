namespace Octopus.Server.MessageContracts.Features.Itsm;

/// <summary>A change request setting given with an execution, for one ITSM provider.</summary>
public abstract class ChangeRequestSettings
{
    public abstract ChangeRequestSettingsType Type { get; }
}
