using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using Google.Protobuf;
using Google.Protobuf.Collections;
using Google.Protobuf.Reflection;

namespace Octopus.Observability.MessageContracts
{
    [OctopusServerInitiated]
    [DebuggerDisplay("{ToString(),nq}")]
    public sealed class FetchContainerLogsRequest : IHasClusterId, IMessage<FetchContainerLogsRequest>, IMessage, IEquatable<FetchContainerLogsRequest>, IDeepCloneable<FetchContainerLogsRequest>, IBufferMessage
    {
        private static readonly MessageParser<FetchContainerLogsRequest> _parser = new MessageParser<FetchContainerLogsRequest>(() => new FetchContainerLogsRequest());

        private UnknownFieldSet _unknownFields;

        public const int SessionIdFieldNumber = 1;
        private SessionId sessionId_;

        public const int NamespaceFieldNumber = 2;
        private string namespace_ = "";

        public const int PodNameFieldNumber = 3;
        private string podName_ = "";

        public const int ContainerNameFieldNumber = 4;
        private string containerName_ = "";

        public const int ShowPreviousContainerFieldNumber = 5;
        private bool showPreviousContainer_;

        public const int ClusterIdFieldNumber = 6;
        private ClusterId clusterId_;

        [DebuggerNonUserCode]
        [GeneratedCode("protoc", null)]
        public static MessageParser<FetchContainerLogsRequest> Parser
        {
            get { return _parser; }
        }

        [DebuggerNonUserCode]
        [GeneratedCode("protoc", null)]
        public static MessageDescriptor Descriptor
        {
            get { return FetchContainerLogsRequestReflection.Descriptor.MessageTypes[0]; }
        }

        [DebuggerNonUserCode]
        [GeneratedCode("protoc", null)]
        MessageDescriptor IMessage.Descriptor
        {
            get { return Descriptor; }
        }

        [DebuggerNonUserCode]
        [GeneratedCode("protoc", null)]
        public FetchContainerLogsRequest()
        {
        }

        [DebuggerNonUserCode]
        [GeneratedCode("protoc", null)]
        public FetchContainerLogsRequest(FetchContainerLogsRequest other) : this()
        {
            sessionId_ = other.sessionId_ != null ? other.sessionId_.Clone() : null;
            namespace_ = other.namespace_;
            podName_ = other.podName_;
            containerName_ = other.containerName_;
            showPreviousContainer_ = other.showPreviousContainer_;
            clusterId_ = other.clusterId_ != null ? other.clusterId_.Clone() : null;
            _unknownFields = UnknownFieldSet.Clone(other._unknownFields);
        }

        [DebuggerNonUserCode]
        [GeneratedCode("protoc", null)]
        public FetchContainerLogsRequest Clone()
        {
            return new FetchContainerLogsRequest(this);
        }

        [DebuggerNonUserCode]
        [GeneratedCode("protoc", null)]
        public SessionId SessionId
        {
            get { return sessionId_; }
            set { sessionId_ = value; }
        }

        [DebuggerNonUserCode]
        [GeneratedCode("protoc", null)]
        public string Namespace
        {
            get { return namespace_; }
            set { namespace_ = ProtoPreconditions.CheckNotNull(value, "value"); }
        }

        [DebuggerNonUserCode]
        [GeneratedCode("protoc", null)]
        public string PodName
        {
            get { return podName_; }
            set { podName_ = ProtoPreconditions.CheckNotNull(value, "value"); }
        }

        [DebuggerNonUserCode]
        [GeneratedCode("protoc", null)]
        public string ContainerName
        {
            get { return containerName_; }
            set { containerName_ = ProtoPreconditions.CheckNotNull(value, "value"); }
        }

        [DebuggerNonUserCode]
        [GeneratedCode("protoc", null)]
        public bool ShowPreviousContainer
        {
            get { return showPreviousContainer_; }
            set { showPreviousContainer_ = value; }
        }

        [DebuggerNonUserCode]
        [GeneratedCode("protoc", null)]
        public ClusterId ClusterId
        {
            get { return clusterId_; }
            set { clusterId_ = value; }
        }

        [DebuggerNonUserCode]
        [GeneratedCode("protoc", null)]
        public override bool Equals(object other)
        {
            return Equals(other as FetchContainerLogsRequest);
        }

        [DebuggerNonUserCode]
        [GeneratedCode("protoc", null)]
        public bool Equals(FetchContainerLogsRequest other)
        {
            if (ReferenceEquals(other, null))
            {
                return false;
            }
            if (ReferenceEquals(other, this))
            {
                return true;
            }
            if (!object.Equals(SessionId, other.SessionId)) return false;
            if (Namespace != other.Namespace) return false;
            if (PodName != other.PodName) return false;
            if (ContainerName != other.ContainerName) return false;
            if (ShowPreviousContainer != other.ShowPreviousContainer) return false;
            if (!object.Equals(ClusterId, other.ClusterId)) return false;
            return object.Equals(_unknownFields, other._unknownFields);
        }

        [DebuggerNonUserCode]
        [GeneratedCode("protoc", null)]
        public override int GetHashCode()
        {
            int hash = 1;
            if (sessionId_ != null) hash ^= SessionId.GetHashCode();
            if (Namespace.Length != 0) hash ^= Namespace.GetHashCode();
            if (PodName.Length != 0) hash ^= PodName.GetHashCode();
            if (ContainerName.Length != 0) hash ^= ContainerName.GetHashCode();
            if (ShowPreviousContainer) hash ^= ShowPreviousContainer.GetHashCode();
            if (clusterId_ != null) hash ^= ClusterId.GetHashCode();
            if (_unknownFields != null)
            {
                hash ^= _unknownFields.GetHashCode();
            }
            return hash;
        }

        [DebuggerNonUserCode]
        [GeneratedCode("protoc", null)]
        public override string ToString()
        {
            return JsonFormatter.ToDiagnosticString(this);
        }

        [DebuggerNonUserCode]
        [GeneratedCode("protoc", null)]
        public void WriteTo(CodedOutputStream output)
        {
            output.WriteRawMessage(this);
        }

        [DebuggerNonUserCode]
        [GeneratedCode("protoc", null)]
        void IBufferMessage.InternalWriteTo(ref WriteContext output)
        {
            if (sessionId_ != null)
            {
                output.WriteRawTag(10);
                output.WriteMessage(SessionId);
            }
            if (Namespace.Length != 0)
            {
                output.WriteRawTag(18);
                output.WriteString(Namespace);
            }
            if (PodName.Length != 0)
            {
                output.WriteRawTag(26);
                output.WriteString(PodName);
            }
            if (ContainerName.Length != 0)
            {
                output.WriteRawTag(34);
                output.WriteString(ContainerName);
            }
            if (ShowPreviousContainer)
            {
                output.WriteRawTag(40);
                output.WriteBool(ShowPreviousContainer);
            }
            if (clusterId_ != null)
            {
                output.WriteRawTag(50);
                output.WriteMessage(ClusterId);
            }
            if (_unknownFields != null)
            {
                _unknownFields.WriteTo(ref output);
            }
        }

        [DebuggerNonUserCode]
        [GeneratedCode("protoc", null)]
        public int CalculateSize()
        {
            int size = 0;
            if (sessionId_ != null)
            {
                size += 1 + CodedOutputStream.ComputeMessageSize(SessionId);
            }
            if (Namespace.Length != 0)
            {
                size += 1 + CodedOutputStream.ComputeStringSize(Namespace);
            }
            if (PodName.Length != 0)
            {
                size += 1 + CodedOutputStream.ComputeStringSize(PodName);
            }
            if (ContainerName.Length != 0)
            {
                size += 1 + CodedOutputStream.ComputeStringSize(ContainerName);
            }
            if (ShowPreviousContainer)
            {
                size += 1 + 1;
            }
            if (clusterId_ != null)
            {
                size += 1 + CodedOutputStream.ComputeMessageSize(ClusterId);
            }
            if (_unknownFields != null)
            {
                size += _unknownFields.CalculateSize();
            }
            return size;
        }

        [DebuggerNonUserCode]
        [GeneratedCode("protoc", null)]
        public void MergeFrom(FetchContainerLogsRequest other)
        {
            if (other == null)
            {
                return;
            }
            if (other.sessionId_ != null)
            {
                if (sessionId_ == null)
                {
                    SessionId = new SessionId();
                }
                SessionId.MergeFrom(other.SessionId);
            }
            if (other.Namespace.Length != 0)
            {
                Namespace = other.Namespace;
            }
            if (other.PodName.Length != 0)
            {
                PodName = other.PodName;
            }
            if (other.ContainerName.Length != 0)
            {
                ContainerName = other.ContainerName;
            }
            if (other.ShowPreviousContainer)
            {
                ShowPreviousContainer = other.ShowPreviousContainer;
            }
            if (other.clusterId_ != null)
            {
                if (clusterId_ == null)
                {
                    ClusterId = new ClusterId();
                }
                ClusterId.MergeFrom(other.ClusterId);
            }
            _unknownFields = UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
        }

        [DebuggerNonUserCode]
        [GeneratedCode("protoc", null)]
        public void MergeFrom(CodedInputStream input)
        {
            input.ReadRawMessage(this);
        }

        [DebuggerNonUserCode]
        [GeneratedCode("protoc", null)]
        void IBufferMessage.InternalMergeFrom(ref ParseContext input)
        {
            uint tag;
            while ((tag = input.ReadTag()) != 0)
            {
                if ((tag & 7) == 4)
                {
                    return;
                }
                switch (tag)
                {
                    default:
                        _unknownFields = UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
                        break;
                    case 10:
                    {
                        if (sessionId_ == null)
                        {
                            SessionId = new SessionId();
                        }
                        input.ReadMessage(SessionId);
                        break;
                    }
                    case 18:
                    {
                        Namespace = input.ReadString();
                        break;
                    }
                    case 26:
                    {
                        PodName = input.ReadString();
                        break;
                    }
                    case 34:
                    {
                        ContainerName = input.ReadString();
                        break;
                    }
                    case 40:
                    {
                        ShowPreviousContainer = input.ReadBool();
                        break;
                    }
                    case 50:
                    {
                        if (clusterId_ == null)
                        {
                            ClusterId = new ClusterId();
                        }
                        input.ReadMessage(ClusterId);
                        break;
                    }
                }
            }
        }
    }
}
