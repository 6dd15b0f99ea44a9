/*
 * Lists the Calamari execution phases, each pinned to an explicit integer value.
 */
namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus
{
    public enum CalamariExecutionPhase
    {
        Precheck = 0,
        RunScript = 1,
        PackageCheckFragment = 2,
        PackageInstallation = 3
    }
}
