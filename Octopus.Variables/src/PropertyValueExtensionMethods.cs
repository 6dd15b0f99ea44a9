/*
 * Converts a resource into a PropertyValue, taking NewValue when the resource is marked sensitive
 * and the plain Value otherwise.
 */
using Octopus.Server.MessageContracts;

namespace Octopus.Variables
{
    public static class PropertyValueExtensionMethods
    {
        public static PropertyValue ToModel(this PropertyValueResource resource)
        {
            return new PropertyValue(resource.IsSensitive ? resource.SensitiveValue.NewValue: resource.Value, resource.IsSensitive);
        }
    }
}
