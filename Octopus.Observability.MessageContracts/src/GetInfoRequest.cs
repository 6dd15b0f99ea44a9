/*
 * Holds a protobuf message with a single string field, a request id, and converts it to and from
 * the protobuf wire format. Writing runs WriteTo → WriteRawMessage → InternalWriteTo, and
 * CalculateSize gives the matching byte count. Reading runs Parser or MergeFrom(CodedInputStream)
 * → ReadRawMessage → InternalMergeFrom. An empty RequestId counts as unset, and the writer, size
 * count, hash and merge all skip it; unrecognised wire fields are carried along in _unknownFields.
 */
using System.Diagnostics;
using Google.Protobuf;
using Octopus.Server.MessageContracts.Grpc;

namespace Octopus.Observability.MessageContracts;

[KubernetesMonitorInitiated]
[DebuggerDisplay("{ToString(),nq}")]
public sealed class GetInfoRequest : IHaveUnaryRequestId, IMessage<GetInfoRequest>, IMessage, System.IEquatable<GetInfoRequest>, IDeepCloneable<GetInfoRequest>, IBufferMessage
{
    /// <summary>
    /// Null until an unhandled tag is read or a merge brings unknown fields in; each use checks for
    /// null.
    /// </summary>
    private Google.Protobuf.UnknownFieldSet _unknownFields;

    /// <summary>Field number for the "request_id" field.</summary>
    public const int RequestIdFieldNumber = 1;

    static readonly MessageParser<GetInfoRequest> _parser =
        new(() => new GetInfoRequest());

    [System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static MessageParser<GetInfoRequest> Parser => _parser;

    /// <summary>
    /// The schema is the first message type in InfoServiceReflection's file descriptor, so this
    /// index must follow that file's declaration order.
    /// </summary>
    [System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static global::Google.Protobuf.Reflection.MessageDescriptor Descriptor
        => InfoServiceReflection.Descriptor.MessageTypes[0];

    [System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    Google.Protobuf.Reflection.MessageDescriptor IMessage.Descriptor
        => Descriptor;

    [System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public GetInfoRequest()
    {
    }

    [System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public GetInfoRequest(GetInfoRequest other) : this()
    {
        // The string is shared rather than copied, which works because strings are immutable;
        // unknown fields are cloned so the copy is independent.
        RequestId = other.RequestId;
        _unknownFields = Google.Protobuf.UnknownFieldSet.Clone(other._unknownFields);
    }

    [System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public GetInfoRequest Clone() => new(this);

    /// <summary>
    /// Starts empty and the setter rejects null, so Length is read everywhere without a null check.
    /// </summary>
    private string requestId_ = "";

    [System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string RequestId
    {
        get => requestId_;
        set => requestId_ = Google.Protobuf.ProtoPreconditions.CheckNotNull(value, nameof(value));
    }

    [System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override bool Equals(object other) => Equals(other as GetInfoRequest);

    [System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool Equals(GetInfoRequest other)
    {
        if (ReferenceEquals(other, null))
            return false;

        if (ReferenceEquals(other, this))
            return true;

        // The string == operator compares ordinally; an unset id equals only another empty id.
        if (RequestId != other.RequestId) return false;
        return Equals(_unknownFields, other._unknownFields);
    }

    [System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override int GetHashCode()
    {
        // Seeded with 1 and XORed with the hash of each set part, so a default instance with no
        // unknown fields hashes to 1.
        var hash = 1;
        if (RequestId.Length != 0)
            hash ^= RequestId.GetHashCode();
        if (_unknownFields != null)
            hash ^= _unknownFields.GetHashCode();
        return hash;
    }

    [System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override string ToString() => Google.Protobuf.JsonFormatter.ToDiagnosticString(this);

    [System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void WriteTo(Google.Protobuf.CodedOutputStream output) => output.WriteRawMessage(this);

    [System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void Google.Protobuf.IBufferMessage.InternalWriteTo(ref Google.Protobuf.WriteContext output)
    {
        if (RequestId.Length != 0)
        {
            // Tag 10 is field 1 with wire type 2 (length-delimited): 1 << 3 | 2.
            output.WriteRawTag(10);
            output.WriteString(RequestId);
        }

        if (_unknownFields != null)
            _unknownFields.WriteTo(ref output);
    }

    [System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int CalculateSize()
    {
        var size = 0;
        // One tag byte plus the length prefix and the UTF-8 bytes; a 10-character ASCII id gives 1
        // + 1 + 10 = 12.
        if (RequestId.Length != 0)
            size += 1 + Google.Protobuf.CodedOutputStream.ComputeStringSize(RequestId);
        if (_unknownFields != null)
            size += _unknownFields.CalculateSize();
        return size;
    }

    [System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(GetInfoRequest other)
    {
        if (other == null) return;

        // Only a non-empty id overwrites the current one, so merging from a default instance
        // leaves RequestId as it was.
        if (other.RequestId.Length != 0)
            RequestId = other.RequestId;
        _unknownFields = Google.Protobuf.UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(Google.Protobuf.CodedInputStream input) => input.ReadRawMessage(this);

    [System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void Google.Protobuf.IBufferMessage.InternalMergeFrom(ref Google.Protobuf.ParseContext input)
    {
        uint tag;
        // Reading stops when ReadTag returns 0 at the end of the input.
        while ((tag = input.ReadTag()) != 0)
        {
            if ((tag & 7) == 4)
                // Abort on any end group tag.
                return;

            switch (tag)
            {
                default:
                    // Unhandled tags, for instance field 1 sent as a varint (tag 8), are kept as
                    // unknown fields rather than rejected.
                    _unknownFields =
                        Google.Protobuf.UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
                    break;
                case 10:
                {
                    // If the field appears more than once, the last value read wins.
                    RequestId = input.ReadString();
                    break;
                }
            }
        }
    }
}
