namespace Octopus.Kubernetes.Resources
{
    /// <summary>
    /// Both fields are trimmed but kept as empty strings, never null.
    /// </summary>
    class GitRepoVolumeSource
    {
        private string? repository;
        private string? revision;

        /// <summary>
        /// Repository URL
        /// </summary>
        public string? Repository
        {
            get => repository.GetTrimmedField();
            set => repository = value;
        }

        /// <summary>
        /// Commit hash for the specified revision.
        /// </summary>
        public string? Revision
        {
            get => revision.GetTrimmedField();
            set => revision = value;
        }
    }
}
