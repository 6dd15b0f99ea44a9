// Stand-in for Octopus.Data (a library of the product's maker, not served): a document with a name.
namespace Octopus.Data.Model;

public interface INamed
{
    string Name { get; }
}
