using System;
namespace Octopus.Kubernetes.Resources
{
    /// <summary>
    /// Path is stored as entered, while Type is trimmed and turned into null when blank.
    /// </summary>
    class HostPathVolumeSource
    {
        private string? type;

        /// <summary>
        /// Path of the directory on the host.
        /// If the path is a symlink, it will follow the link to the real path.
        /// More Info: https://kubernetes.io/docs/concepts/storage/volumes#hostpath
        /// </summary>
        public string? Path { get; set; }

        /// <summary>
        /// Type for HostPath Volumes
        /// Defaults to "" (empty or variable)
        ///
        /// Check https://kubernetes.io/docs/concepts/storage/volumes#hostpath
        /// for a list of supported values
        /// </summary>
        public string? Type
        {
            get => type.GetTrimmedOrNullField();
            set => type = value;
        }
    }
}
