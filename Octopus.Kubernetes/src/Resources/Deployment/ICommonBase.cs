namespace Octopus.Kubernetes.Resources.Deployment
{
    /// <summary>
    /// This interface contains the properties of the base resource that are shared by both a <see
    /// cref="DaemonSetResource" /> object and a <see cref="StatefulSetResource" />. This is not meant to be
    /// implemented by an end user.
    /// </summary>
    interface ICommonBase<out T> where T: class, ICommonBaseSpec
    {
        string? ApiVersion { get; set; }
        ObjectMeta? Metadata { get; }
        /// <summary>
        /// Getter only, because T is covariant (out) and a setter would not compile.
        /// </summary>
        T Spec { get; }
    }
}
