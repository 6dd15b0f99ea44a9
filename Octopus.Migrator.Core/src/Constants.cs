/*
 * Defines a single shared string constant: a hyphen with one space on each side.
 */
namespace Octopus.Migrator.Core
{
    public class Constants
    {
        public const string FileNameSeperator = " - ";
    }
}
