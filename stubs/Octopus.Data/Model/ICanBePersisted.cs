// Stand-in for Octopus.Data (a library of the product's maker, not served): marks a type that is
// kept in the database.
namespace Octopus.Data.Model;

public interface ICanBePersisted
{
}
