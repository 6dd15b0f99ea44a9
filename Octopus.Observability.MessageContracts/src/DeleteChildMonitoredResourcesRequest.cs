using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using Google.Protobuf;
using Google.Protobuf.Collections;
using Google.Protobuf.Reflection;

namespace Octopus.Observability.MessageContracts
{
    [KubernetesMonitorInitiated]
    [DebuggerDisplay("{ToString(),nq}")]
    public sealed class DeleteChildMonitoredResourcesRequest : IHasClusterId, IMessage<DeleteChildMonitoredResourcesRequest>, IMessage, IEquatable<DeleteChildMonitoredResourcesRequest>, IDeepCloneable<DeleteChildMonitoredResourcesRequest>, IBufferMessage
    {
        private static readonly MessageParser<DeleteChildMonitoredResourcesRequest> _parser = new MessageParser<DeleteChildMonitoredResourcesRequest>(() => new DeleteChildMonitoredResourcesRequest());

        private UnknownFieldSet _unknownFields;

        public const int ApplicationInstanceIdFieldNumber = 1;
        private ApplicationInstanceId applicationInstanceId_;

        public const int ClusterIdFieldNumber = 2;
        private ClusterId clusterId_;

        public const int ResourceKeysFieldNumber = 3;
        private static readonly FieldCodec<ResourceKey> _repeated_resourceKeys_codec = FieldCodec.ForMessage(26u, ResourceKey.Parser);
        private readonly RepeatedField<ResourceKey> resourceKeys_ = new RepeatedField<ResourceKey>();

        [DebuggerNonUserCode]
        [GeneratedCode("protoc", null)]
        public static MessageParser<DeleteChildMonitoredResourcesRequest> Parser
        {
            get { return _parser; }
        }

        [DebuggerNonUserCode]
        [GeneratedCode("protoc", null)]
        public static MessageDescriptor Descriptor
        {
            get { return LiveStatusServiceReflection.Descriptor.MessageTypes[6]; }
        }

        [DebuggerNonUserCode]
        [GeneratedCode("protoc", null)]
        MessageDescriptor IMessage.Descriptor
        {
            get { return Descriptor; }
        }

        [DebuggerNonUserCode]
        [GeneratedCode("protoc", null)]
        public DeleteChildMonitoredResourcesRequest()
        {
        }

        [DebuggerNonUserCode]
        [GeneratedCode("protoc", null)]
        public DeleteChildMonitoredResourcesRequest(DeleteChildMonitoredResourcesRequest other) : this()
        {
            applicationInstanceId_ = other.applicationInstanceId_ != null ? other.applicationInstanceId_.Clone() : null;
            clusterId_ = other.clusterId_ != null ? other.clusterId_.Clone() : null;
            resourceKeys_ = other.resourceKeys_.Clone();
            _unknownFields = UnknownFieldSet.Clone(other._unknownFields);
        }

        [DebuggerNonUserCode]
        [GeneratedCode("protoc", null)]
        public DeleteChildMonitoredResourcesRequest Clone()
        {
            return new DeleteChildMonitoredResourcesRequest(this);
        }

        [DebuggerNonUserCode]
        [GeneratedCode("protoc", null)]
        public ApplicationInstanceId ApplicationInstanceId
        {
            get { return applicationInstanceId_; }
            set { applicationInstanceId_ = value; }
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
        public RepeatedField<ResourceKey> ResourceKeys
        {
            get { return resourceKeys_; }
        }

        [DebuggerNonUserCode]
        [GeneratedCode("protoc", null)]
        public override bool Equals(object other)
        {
            return Equals(other as DeleteChildMonitoredResourcesRequest);
        }

        [DebuggerNonUserCode]
        [GeneratedCode("protoc", null)]
        public bool Equals(DeleteChildMonitoredResourcesRequest other)
        {
            if (ReferenceEquals(other, null))
            {
                return false;
            }
            if (ReferenceEquals(other, this))
            {
                return true;
            }
            if (!object.Equals(ApplicationInstanceId, other.ApplicationInstanceId)) return false;
            if (!object.Equals(ClusterId, other.ClusterId)) return false;
            if (!resourceKeys_.Equals(other.resourceKeys_)) return false;
            return object.Equals(_unknownFields, other._unknownFields);
        }

        [DebuggerNonUserCode]
        [GeneratedCode("protoc", null)]
        public override int GetHashCode()
        {
            int hash = 1;
            if (applicationInstanceId_ != null) hash ^= ApplicationInstanceId.GetHashCode();
            if (clusterId_ != null) hash ^= ClusterId.GetHashCode();
            hash ^= resourceKeys_.GetHashCode();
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
            if (applicationInstanceId_ != null)
            {
                output.WriteRawTag(10);
                output.WriteMessage(ApplicationInstanceId);
            }
            if (clusterId_ != null)
            {
                output.WriteRawTag(18);
                output.WriteMessage(ClusterId);
            }
            resourceKeys_.WriteTo(ref output, _repeated_resourceKeys_codec);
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
            if (applicationInstanceId_ != null)
            {
                size += 1 + CodedOutputStream.ComputeMessageSize(ApplicationInstanceId);
            }
            if (clusterId_ != null)
            {
                size += 1 + CodedOutputStream.ComputeMessageSize(ClusterId);
            }
            size += resourceKeys_.CalculateSize(_repeated_resourceKeys_codec);
            if (_unknownFields != null)
            {
                size += _unknownFields.CalculateSize();
            }
            return size;
        }

        [DebuggerNonUserCode]
        [GeneratedCode("protoc", null)]
        public void MergeFrom(DeleteChildMonitoredResourcesRequest other)
        {
            if (other == null)
            {
                return;
            }
            if (other.applicationInstanceId_ != null)
            {
                if (applicationInstanceId_ == null)
                {
                    ApplicationInstanceId = new ApplicationInstanceId();
                }
                ApplicationInstanceId.MergeFrom(other.ApplicationInstanceId);
            }
            if (other.clusterId_ != null)
            {
                if (clusterId_ == null)
                {
                    ClusterId = new ClusterId();
                }
                ClusterId.MergeFrom(other.ClusterId);
            }
            resourceKeys_.Add(other.resourceKeys_);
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
                        if (applicationInstanceId_ == null)
                        {
                            ApplicationInstanceId = new ApplicationInstanceId();
                        }
                        input.ReadMessage(ApplicationInstanceId);
                        break;
                    }
                    case 18:
                    {
                        if (clusterId_ == null)
                        {
                            ClusterId = new ClusterId();
                        }
                        input.ReadMessage(ClusterId);
                        break;
                    }
                    case 26:
                    {
                        resourceKeys_.AddEntriesFrom(ref input, _repeated_resourceKeys_codec);
                        break;
                    }
                }
            }
        }
    }
}
