/*
 * Pairs an action package reference with extra variables for that reference, keyed by string. Both
 * values are set once through the constructor.
 */
using System.Collections.Generic;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.PackageAcquisition
{
    public class AcquiredArtifactMapPackageVariableDataDto
    {
        public AcquiredArtifactMapPackageVariableDataDto(ActionPackageReferenceNameDto actionPackageReferenceName,
            Dictionary<string, PropertyValueDto> additionalVariables)
        {
            ActionPackageReferenceName = actionPackageReferenceName;
            AdditionalVariables = additionalVariables;
        }
        
        public ActionPackageReferenceNameDto ActionPackageReferenceName { get; }
        /// <summary>
        /// The dictionary itself stays mutable, and the getter returns the same instance, so a
        /// caller that adds entries changes what every other holder of this object sees.
        /// </summary>
        public Dictionary<string, PropertyValueDto> AdditionalVariables { get; }
    }
}
