/*
 * Package requirement for a step, with LetOctopusDecide as the zero and therefore default value.
 */
namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus
{
    public enum ExecutionStepPackageRequirement
    {
        LetOctopusDecide = 0,
        BeforePackageAcquisition = 1,
        AfterPackageAcquisition = 2
    }
}
