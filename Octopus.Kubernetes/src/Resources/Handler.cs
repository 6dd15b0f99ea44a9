/*
 * A lifecycle handler that can hold an exec, HTTP GET or TCP socket action. Each getter hides an
 * action that has no values. HasValues is therefore true only when at least one non-empty action
 * is attached, and nothing here limits it to a single action.
 */
using Octopus.Kubernetes.Resources.Deployment;

namespace Octopus.Kubernetes.Resources
{
    class Handler : IHasValue
    {
        private ExecAction? exec;
        private HTTPGetAction? httpGet;
        private TCPSocketAction? tcpSocket;

        public ExecAction? Exec
        {
            get => exec?.HasValues() == true ? exec : null;
            set => exec = value;
        }

        public HTTPGetAction? HttpGet
        {
            get => httpGet?.HasValues() == true ? httpGet : null;
            set => httpGet = value;
        }

        public TCPSocketAction? TcpSocket
        {
            get => tcpSocket?.HasValues() == true ? tcpSocket : null;
            set => tcpSocket = value;
        }

        public bool HasValues()
        {
            return Exec != null || HttpGet != null || TcpSocket != null;
        }
    }
}
