// Stand-in for Octopus.Data (a library of the product's maker, not served): an object that makes a deep copy of itself.
namespace Octopus.Data.Model.Cloning;

public interface IDeepCloneable<out T>
{
    T DeepClone();
}
