/*
 * Holds a package reference id with a key-value map of acquisition details.
 */
using System.Collections.Generic;


namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus
{
    public class PackageAcquisitionInformationDto
    {
        public PackageAcquisitionInformationDto(string referenceId, Dictionary<string, string> acquisitionInformation)
        {
            ReferenceId = referenceId;
            // Copying detaches the map from the caller's dictionary and uses the default string
            // comparer; a null argument throws ArgumentNullException.
            AcquisitionInformation = new Dictionary<string, string>(acquisitionInformation);
        }

        public string ReferenceId { get; private set; }

        public Dictionary<string, string> AcquisitionInformation { get; private set; }
    }
}
