/*
 * Precheck facts about a machine's platform: operating system major and minor version and name,
 * architecture, whether setsid is supported, and a bootstrapper name. The version numbers and the
 * setsid flag are nullable, so each of them can be absent on its own.
 */
namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.StartExecution;

public class MachinePrecheckDto
{
    public MachinePrecheckDto(
        int? operatingSystemMajorVersion,
        int? operatingSystemMinorVersion,
        string operatingSystemName,
        string architecture,
        bool? supportsSetSid,
        string bootstrapperName)
    {
        OperatingSystemMajorVersion = operatingSystemMajorVersion;
        OperatingSystemMinorVersion = operatingSystemMinorVersion;
        OperatingSystemName = operatingSystemName;
        Architecture = architecture;
        SupportsSetSid = supportsSetSid;
        BootstrapperName = bootstrapperName;
    }

    public int? OperatingSystemMajorVersion { get; }
    public int? OperatingSystemMinorVersion { get; }
    public string OperatingSystemName { get; }
    public string Architecture { get; }
    public bool? SupportsSetSid { get; }
    public string BootstrapperName { get; }
}
