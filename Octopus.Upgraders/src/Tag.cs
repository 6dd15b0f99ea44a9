/*
 * Positional record that pairs an Id with a CanonicalName, with value equality.
 */
namespace Octopus.Upgraders.UpgradeScripts
{
    record Tag(string Id, string CanonicalName);
}
