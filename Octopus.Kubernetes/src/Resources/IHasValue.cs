/*
 * Lets a resource report through HasValues whether it holds any values.
 */
namespace Octopus.Kubernetes.Resources
{
    interface IHasValue
    {
        bool HasValues();
    }
}
