namespace Octopus.Migrator.Core.ImportProcess
{
    /// <summary>
    /// Specifies the import behaviour when dealing with raw logs files 
    /// </summary>
    public enum RawLogImportBehaviour
    {
        /// <summary>
        /// Imports only the raw logs from the dump and if there are none - imports the logs from octoposrc  
        /// </summary>
        Default,
        /// <summary>
        /// Imports only raw logs from the dump (even if there are no raw logs)  			
        /// </summary>
        OnlyLogs,
		/// <summary>
		/// Imports the logs directly from the octoposrc file
		/// </summary>
		NoLogs
    }
}
