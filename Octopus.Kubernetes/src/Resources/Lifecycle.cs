/*
 * A container lifecycle with optional pre-stop and post-start handlers. Each getter hides a
 * handler that has no values, and HasValues is true when either non-empty handler is present.
 */
namespace Octopus.Kubernetes.Resources
{
    class Lifecycle : IHasValue
    {
        private Handler? postStart;
        private Handler? preStop;

        public Handler? PreStop
        {
            get => preStop?.HasValues() == true ? preStop : null;
            set => preStop = value;
        }

        public Handler? PostStart
        {
            get => postStart?.HasValues() == true ? postStart : null;
            set => postStart = value;
        }

        public bool HasValues()
        {
            return PreStop != null || PostStart != null;
        }
    }
}
