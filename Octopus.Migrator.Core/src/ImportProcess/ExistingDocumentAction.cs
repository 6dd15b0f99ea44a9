namespace Octopus.Migrator.Core.ImportProcess
{
    /// <summary>
    /// Skip still records a mapping, so later references resolve to the existing document.
    /// </summary>
    public enum ExistingDocumentAction
    {
        /// <summary>
        /// The new document overwrites the existing one
        /// </summary>
        Overwrite,

        /// <summary>
        /// The new document is skipped, and a mapping to the existing document is recorded
        /// </summary>
        Skip
    }
}
