using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using Google.Protobuf;
using Google.Protobuf.Collections;
using Google.Protobuf.Reflection;

namespace Octopus.Observability.MessageContracts
{
    /// <summary>
    /// This message is sent any time we refresh the kubernetes resources and serves to update
    /// which resources are monitored, the status of the monitored resources and the state of any
    /// non-monitored kubernetes resources in the cluster
    /// </summary>
    [SuppressMessage("ReSharper", "All")]
    [KubernetesMonitorInitiated]
    [DebuggerDisplay("{ToString(),nq}")]
    public sealed class ReplaceMonitoredResourcesRequest : IHasClusterId, IMessage<ReplaceMonitoredResourcesRequest>, IMessage, IEquatable<ReplaceMonitoredResourcesRequest>, IDeepCloneable<ReplaceMonitoredResourcesRequest>, IBufferMessage
    {
        private static readonly MessageParser<ReplaceMonitoredResourcesRequest> _parser = new MessageParser<ReplaceMonitoredResourcesRequest>(() => new ReplaceMonitoredResourcesRequest());

        private UnknownFieldSet _unknownFields;

        public const int ApplicationInstanceIdFieldNumber = 1;
        private ApplicationInstanceId applicationInstanceId_;

        public const int ClusterIdFieldNumber = 2;
        private ClusterId clusterId_;

        public const int PresentMonitoredResourcesFieldNumber = 4;
        private static readonly FieldCodec<PresentMonitoredResource> _repeated_presentMonitoredResources_codec = FieldCodec.ForMessage(34u, PresentMonitoredResource.Parser);
        private readonly RepeatedField<PresentMonitoredResource> presentMonitoredResources_ = new RepeatedField<PresentMonitoredResource>();

        public const int ChildMonitoredResourcesFieldNumber = 5;
        private static readonly FieldCodec<ChildMonitoredResource> _repeated_childMonitoredResources_codec = FieldCodec.ForMessage(42u, ChildMonitoredResource.Parser);
        private readonly RepeatedField<ChildMonitoredResource> childMonitoredResources_ = new RepeatedField<ChildMonitoredResource>();

        public const int MissingMonitoredResourcesFieldNumber = 6;
        private static readonly FieldCodec<MissingMonitoredResource> _repeated_missingMonitoredResources_codec = FieldCodec.ForMessage(50u, MissingMonitoredResource.Parser);
        private readonly RepeatedField<MissingMonitoredResource> missingMonitoredResources_ = new RepeatedField<MissingMonitoredResource>();

        public const int UnknownMonitoredResourcesFieldNumber = 7;
        private static readonly FieldCodec<UnknownMonitoredResource> _repeated_unknownMonitoredResources_codec = FieldCodec.ForMessage(58u, UnknownMonitoredResource.Parser);
        private readonly RepeatedField<UnknownMonitoredResource> unknownMonitoredResources_ = new RepeatedField<UnknownMonitoredResource>();

        [DebuggerNonUserCode]
        [GeneratedCode("protoc", null)]
        public static MessageParser<ReplaceMonitoredResourcesRequest> Parser => _parser;

        [DebuggerNonUserCode]
        [GeneratedCode("protoc", null)]
        public static MessageDescriptor Descriptor => LiveStatusServiceReflection.Descriptor.MessageTypes[2];

        [DebuggerNonUserCode]
        [GeneratedCode("protoc", null)]
        MessageDescriptor IMessage.Descriptor => Descriptor;

        [DebuggerNonUserCode]
        [GeneratedCode("protoc", null)]
        public ReplaceMonitoredResourcesRequest()
        {
        }

        [DebuggerNonUserCode]
        [GeneratedCode("protoc", null)]
        public ReplaceMonitoredResourcesRequest(ReplaceMonitoredResourcesRequest other) : this()
        {
            applicationInstanceId_ = other.applicationInstanceId_?.Clone();
            clusterId_ = other.clusterId_?.Clone();
            presentMonitoredResources_ = other.presentMonitoredResources_.Clone();
            childMonitoredResources_ = other.childMonitoredResources_.Clone();
            missingMonitoredResources_ = other.missingMonitoredResources_.Clone();
            unknownMonitoredResources_ = other.unknownMonitoredResources_.Clone();
            _unknownFields = UnknownFieldSet.Clone(other._unknownFields);
        }

        [DebuggerNonUserCode]
        [GeneratedCode("protoc", null)]
        public ReplaceMonitoredResourcesRequest Clone()
        {
            return new ReplaceMonitoredResourcesRequest(this);
        }

        [DebuggerNonUserCode]
        [GeneratedCode("protoc", null)]
        public ApplicationInstanceId ApplicationInstanceId
        {
            get => applicationInstanceId_;
            set => applicationInstanceId_ = value;
        }

        [DebuggerNonUserCode]
        [GeneratedCode("protoc", null)]
        public ClusterId ClusterId
        {
            get => clusterId_;
            set => clusterId_ = value;
        }

        [DebuggerNonUserCode]
        [GeneratedCode("protoc", null)]
        public RepeatedField<PresentMonitoredResource> PresentMonitoredResources => presentMonitoredResources_;

        [DebuggerNonUserCode]
        [GeneratedCode("protoc", null)]
        public RepeatedField<ChildMonitoredResource> ChildMonitoredResources => childMonitoredResources_;

        [DebuggerNonUserCode]
        [GeneratedCode("protoc", null)]
        public RepeatedField<MissingMonitoredResource> MissingMonitoredResources => missingMonitoredResources_;

        [DebuggerNonUserCode]
        [GeneratedCode("protoc", null)]
        public RepeatedField<UnknownMonitoredResource> UnknownMonitoredResources => unknownMonitoredResources_;

        [DebuggerNonUserCode]
        [GeneratedCode("protoc", null)]
        public override bool Equals(object other)
        {
            return Equals(other as ReplaceMonitoredResourcesRequest);
        }

        [DebuggerNonUserCode]
        [GeneratedCode("protoc", null)]
        public bool Equals(ReplaceMonitoredResourcesRequest other)
        {
            if (other is null) return false;
            if (ReferenceEquals(other, this)) return true;
            if (!object.Equals(ApplicationInstanceId, other.ApplicationInstanceId)) return false;
            if (!object.Equals(ClusterId, other.ClusterId)) return false;
            if (!presentMonitoredResources_.Equals(other.presentMonitoredResources_)) return false;
            if (!childMonitoredResources_.Equals(other.childMonitoredResources_)) return false;
            if (!missingMonitoredResources_.Equals(other.missingMonitoredResources_)) return false;
            if (!unknownMonitoredResources_.Equals(other.unknownMonitoredResources_)) return false;
            return object.Equals(_unknownFields, other._unknownFields);
        }

        [DebuggerNonUserCode]
        [GeneratedCode("protoc", null)]
        public override int GetHashCode()
        {
            var hash = 1;
            if (applicationInstanceId_ != null) hash ^= ApplicationInstanceId.GetHashCode();
            if (clusterId_ != null) hash ^= ClusterId.GetHashCode();
            hash ^= presentMonitoredResources_.GetHashCode();
            hash ^= childMonitoredResources_.GetHashCode();
            hash ^= missingMonitoredResources_.GetHashCode();
            hash ^= unknownMonitoredResources_.GetHashCode();
            if (_unknownFields != null) hash ^= _unknownFields.GetHashCode();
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
            presentMonitoredResources_.WriteTo(ref output, _repeated_presentMonitoredResources_codec);
            childMonitoredResources_.WriteTo(ref output, _repeated_childMonitoredResources_codec);
            missingMonitoredResources_.WriteTo(ref output, _repeated_missingMonitoredResources_codec);
            unknownMonitoredResources_.WriteTo(ref output, _repeated_unknownMonitoredResources_codec);
            _unknownFields?.WriteTo(ref output);
        }

        [DebuggerNonUserCode]
        [GeneratedCode("protoc", null)]
        public int CalculateSize()
        {
            var size = 0;
            if (applicationInstanceId_ != null) size += 1 + CodedOutputStream.ComputeMessageSize(ApplicationInstanceId);
            if (clusterId_ != null) size += 1 + CodedOutputStream.ComputeMessageSize(ClusterId);
            size += presentMonitoredResources_.CalculateSize(_repeated_presentMonitoredResources_codec);
            size += childMonitoredResources_.CalculateSize(_repeated_childMonitoredResources_codec);
            size += missingMonitoredResources_.CalculateSize(_repeated_missingMonitoredResources_codec);
            size += unknownMonitoredResources_.CalculateSize(_repeated_unknownMonitoredResources_codec);
            if (_unknownFields != null) size += _unknownFields.CalculateSize();
            return size;
        }

        [DebuggerNonUserCode]
        [GeneratedCode("protoc", null)]
        public void MergeFrom(ReplaceMonitoredResourcesRequest other)
        {
            if (other is null) return;
            if (other.applicationInstanceId_ != null)
            {
                if (applicationInstanceId_ == null) ApplicationInstanceId = new ApplicationInstanceId();
                ApplicationInstanceId.MergeFrom(other.ApplicationInstanceId);
            }
            if (other.clusterId_ != null)
            {
                if (clusterId_ == null) ClusterId = new ClusterId();
                ClusterId.MergeFrom(other.ClusterId);
            }
            presentMonitoredResources_.Add(other.presentMonitoredResources_);
            childMonitoredResources_.Add(other.childMonitoredResources_);
            missingMonitoredResources_.Add(other.missingMonitoredResources_);
            unknownMonitoredResources_.Add(other.unknownMonitoredResources_);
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
                if ((tag & 7) == 4) return;
                switch (tag)
                {
                    case 10:
                        if (applicationInstanceId_ == null) ApplicationInstanceId = new ApplicationInstanceId();
                        input.ReadMessage(ApplicationInstanceId);
                        break;
                    case 18:
                        if (clusterId_ == null) ClusterId = new ClusterId();
                        input.ReadMessage(ClusterId);
                        break;
                    case 34:
                        presentMonitoredResources_.AddEntriesFrom(ref input, _repeated_presentMonitoredResources_codec);
                        break;
                    case 42:
                        childMonitoredResources_.AddEntriesFrom(ref input, _repeated_childMonitoredResources_codec);
                        break;
                    case 50:
                        missingMonitoredResources_.AddEntriesFrom(ref input, _repeated_missingMonitoredResources_codec);
                        break;
                    case 58:
                        unknownMonitoredResources_.AddEntriesFrom(ref input, _repeated_unknownMonitoredResources_codec);
                        break;
                    default:
                        _unknownFields = UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
                        break;
                }
            }
        }
    }
}
