/*
 * Lets a result compare itself for equivalence with another result of its own type.
 */
namespace Octopus.Migrator.Core
{
    public interface IMigratorResult<in T>
        where T : IMigratorResult<T>
    {
        bool IsEquivalentTo(T other);
    }
}
