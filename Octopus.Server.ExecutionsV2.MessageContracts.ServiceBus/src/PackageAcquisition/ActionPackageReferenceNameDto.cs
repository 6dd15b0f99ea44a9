/*
 * Identifies one package reference on one action by three strings: the action id, the reference
 * name and PackageReferenceReferenceId. Nothing is validated, so null or empty strings pass
 * through unchanged.
 */
namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.PackageAcquisition
{
    public class ActionPackageReferenceNameDto
    {
        public ActionPackageReferenceNameDto(string actionId,
            string packageReferenceName,
            string packageReferenceReferenceId)
        {
            ActionId = actionId;
            PackageReferenceName = packageReferenceName;
            PackageReferenceReferenceId = packageReferenceReferenceId;
        }
        
        public string ActionId { get; }
        public string PackageReferenceName { get; }
        public string PackageReferenceReferenceId { get; }
    }
}
