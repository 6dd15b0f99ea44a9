/*
 * Strips step-package reference ids from the dependency entries of an action.
 */
using System.Linq;
using Newtonsoft.Json.Linq;
using Serilog;

namespace Octopus.Upgraders.CommonUpgraders.SpfDeprecation;

internal class PropertyRemovers
{
    internal static void RemoveStepPackageReferenceIds(JObject action, string dependencyType)
    {
        // Missing properties and non-array values are left alone; within the array only object
        // entries are touched, and entries lacking the key stay unchanged.
        if (action.TryGetValue(dependencyType, out var properties))
        {
            if (properties is JArray propertiesArray)
            {
                foreach (var packageDependency in propertiesArray.Children().Where(x => x is JObject).Cast<JObject>())
                {
                    packageDependency.Remove(SpfPropertyKeys.StepPackageInputsReferenceId);
                }
            }
        }
    }
}
