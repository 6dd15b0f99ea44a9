// Stand-in for Octopus.Data (a library of the product's maker, not served): a class that deep-copies values of a type it does not own.
namespace Octopus.Data.Model.Cloning;

public interface IDeepCloner<T>
{
    static abstract T DeepClone(T input);
}
