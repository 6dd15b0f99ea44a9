namespace Octopus.Kubernetes.Resources.Deployment
{
    /// <summary>
    /// This interface contains the spec properties of the base resource that are shared by both a <see
    /// cref="DeploymentTemplateResource{TSpec}" /> object and a <see cref="DeploymentSpec" />. This is not meant to
    /// be implemented by an end user.
    /// </summary>
    interface ICommonBaseSpec
    {
        LabelSelector Selector { get; set; }
        PodTemplateSpec Template { get; set; }
        /// <summary>
        /// Kept as a nullable string rather than a number, so any parsing falls to the consumer.
        /// </summary>
        string? RevisionHistoryLimit { get; set; }
    }
}
