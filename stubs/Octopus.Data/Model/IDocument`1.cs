// Stand-in for Octopus.Data (a library of the product's maker, not served): a named document keyed by an id of the given type.
namespace Octopus.Data.Model;

public interface IDocument<out TKey> : IId<TKey>, INamed
{
}
