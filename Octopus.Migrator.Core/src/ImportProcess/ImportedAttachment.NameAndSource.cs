/*
 * Adds a settable name and source to the partial imported attachment class.
 */
namespace Octopus.Migrator.Core.ImportProcess
{
    public partial class ImportedAttachment
    {
        public string Name { get; set; }
        public string Source { get; set; }
    }
}
