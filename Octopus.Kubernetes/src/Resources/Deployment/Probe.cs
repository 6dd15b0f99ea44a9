/*
 * Describes a container probe. The YAML-ignored Type picks which of three stored actions is
 * emitted, and the timing fields are strings written as plain scalars with per-field validity
 * checks. Action getters return their field only when Type matches and the action reports values,
 * so switching Type keeps the other actions stored but hides them. HasValues reads those getters
 * and can skip the success threshold.
 */
using YamlDotNet.Serialization;
using ScalarStyle = YamlDotNet.Core.ScalarStyle;

namespace Octopus.Kubernetes.Resources.Deployment
{
    class Probe : IHasValue
    {
        /// <summary>
        /// Type is compared against these constants with case-sensitive string equality; a null or
        /// any other Type hides every action.
        /// </summary>
        public const string ExecType = "Command";
        public const string HttpGetType = "HttpGet";
        public const string TcpSocketType = "TcpSocket";

        [YamlIgnore]
        public string? Type { get; set; }

        ExecAction? exec;

        public ExecAction? Exec
        {
            // Example: with Type "HttpGet" and both exec and httpGet set, Exec returns null and
            // HttpGet returns httpGet if it has values.
            get => Type == ExecType && (exec?.HasValues() ?? false) ? exec : null;
            set => exec = value;
        }

        HTTPGetAction? httpGet;

        public HTTPGetAction? HttpGet
        {
            get => Type == HttpGetType && (httpGet?.HasValues() ?? false) ? httpGet : null;
            set => httpGet = value;
        }

        TCPSocketAction? tcpSocket;

        public TCPSocketAction? TcpSocket
        {
            get => Type == TcpSocketType && (tcpSocket?.HasValues() ?? false) ? tcpSocket : null;
            set => tcpSocket = value;
        }

        string? failureThreshold;

        /// <summary>
        /// Plain style emits the threshold unquoted, so YAML reads it as a number rather than a
        /// string.
        /// </summary>
        [YamlMember(ScalarStyle = ScalarStyle.Plain)]
        public string? FailureThreshold
        {
            get => failureThreshold.GetTrimmedOrNullField();
            set => failureThreshold = value;
        }

        [YamlIgnore]
        public bool FailureThresholdValid => FailureThreshold.IsEmptyVariableOrNumber();

        string? initialDelaySeconds;

        [YamlMember(ScalarStyle = ScalarStyle.Plain)]
        public string? InitialDelaySeconds
        {
            get => initialDelaySeconds.GetTrimmedOrNullField();
            set => initialDelaySeconds = value;
        }

        [YamlIgnore]
        public bool InitialDelaySecondsValid => InitialDelaySeconds.IsEmptyVariableOrNumber();

        string? periodSeconds;

        [YamlMember(ScalarStyle = ScalarStyle.Plain)]
        public string? PeriodSeconds
        {
            get => periodSeconds.GetTrimmedOrNullField();
            set => periodSeconds = value;
        }

        [YamlIgnore]
        public bool PeriodSecondsValid => PeriodSeconds.IsEmptyVariableOrNumber();

        string? successThreshold;

        [YamlMember(ScalarStyle = ScalarStyle.Plain)]
        public string? SuccessThreshold
        {
            get => successThreshold.GetTrimmedOrNullField();
            set => successThreshold = value;
        }

        [YamlIgnore]
        public bool SuccessThresholdValid => SuccessThreshold.IsEmptyVariableOrNumber();

        string? timeoutSeconds;

        [YamlMember(ScalarStyle = ScalarStyle.Plain)]
        public string? TimeoutSeconds
        {
            get => timeoutSeconds.GetTrimmedOrNullField();
            set => timeoutSeconds = value;
        }

        [YamlIgnore]
        public bool TimeoutSecondsValid => TimeoutSeconds.IsEmptyVariableOrNumber();

        /// <summary>
        /// Passing true leaves SuccessThreshold out: a probe with only a success threshold gives
        /// false here but true from HasValues().
        /// </summary>
        public bool HasValues(bool ignoreSuccess) =>
            Exec is not null || HttpGet is not null || TcpSocket is not null || FailureThreshold is not null || InitialDelaySeconds is not null ||
            PeriodSeconds is not null || (!ignoreSuccess && SuccessThreshold is not null) || TimeoutSeconds is not null;

        public bool HasValues() => HasValues(false);
    }
}
