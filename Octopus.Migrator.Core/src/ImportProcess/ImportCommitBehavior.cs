namespace Octopus.Migrator.Core.ImportProcess
{
    /// <summary>
    /// Only CommitDespiteValidationErrors keeps data when validation fails.
    /// </summary>
    public enum ImportCommitBehavior
    {
        /// <summary>
        /// Commit the import to the database, irrespective of the success or failure of the import, due to validation errors.
        /// </summary>
        CommitDespiteValidationErrors,
        /// <summary>
        /// If there are validations errors, rollback the transaction, then fail the import
        /// </summary>
        Commit,
        /// <summary>
        /// Rollback the import transaction
        /// </summary>
        Rollback
    }
}
