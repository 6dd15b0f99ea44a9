/*
 * Holds a protobuf message with two nested message fields, a session id and a cluster id, plus
 * three string fields (namespace, kind and name), and converts it to and from the protobuf wire
 * format. Writing runs WriteTo → WriteRawMessage → InternalWriteTo, and CalculateSize counts the
 * same bytes beforehand. Reading runs Parser or MergeFrom(CodedInputStream) → ReadRawMessage →
 * InternalMergeFrom. A null nested message or an empty string counts as unset, and the writer,
 * size count, hash and merge all skip it, so all of them must keep that same rule. Wire fields the
 * reader does not recognise are kept in _unknownFields, then written back out, compared and cloned
 * along with the rest.
 */
using System.Diagnostics;
using Google.Protobuf;

namespace Octopus.Observability.MessageContracts;

[OctopusServerInitiated]
[DebuggerDisplay("{ToString(),nq}")]
public sealed class FetchEventsRequest : IHasClusterId, IMessage<FetchEventsRequest>, IMessage, System.IEquatable<FetchEventsRequest>, IDeepCloneable<FetchEventsRequest>, IBufferMessage
{
    /// <summary>
    /// Stays null until the parser meets an unhandled tag or a merge brings some in; every method
    /// that uses it checks for null first.
    /// </summary>
    private Google.Protobuf.UnknownFieldSet _unknownFields;

    /// <summary>Field number for the "session_id" field.</summary>
    public const int SessionIdFieldNumber = 1;
    /// <summary>
    /// Null means unset. Unlike the string fields, which start empty, the setter stores null as
    /// given, and that clears the field.
    /// </summary>
    private SessionId sessionId_;

    /// <summary>Field number for the "cluster_id" field.</summary>
    public const int ClusterIdFieldNumber = 2;
    private ClusterId clusterId_;

    /// <summary>Field number for the "namespace" field.</summary>
    public const int NamespaceFieldNumber = 3;

    /// <summary>Field number for the "kind" field.</summary>
    public const int KindFieldNumber = 4;

    /// <summary>Field number for the "name" field.</summary>
    public const int NameFieldNumber = 5;

    /// <summary>
    /// One shared parser builds each instance through the parameterless constructor and then merges
    /// the input into it.
    /// </summary>
    static readonly MessageParser<FetchEventsRequest> _parser =
        new(() => new FetchEventsRequest());

    [System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static MessageParser<FetchEventsRequest> Parser => _parser;

    /// <summary>
    /// The schema is the first message type listed in FetchEventsRequestReflection's file
    /// descriptor, so this index must follow that file's declaration order.
    /// </summary>
    [System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static global::Google.Protobuf.Reflection.MessageDescriptor Descriptor
        => FetchEventsRequestReflection.Descriptor.MessageTypes[0];

    [System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    Google.Protobuf.Reflection.MessageDescriptor IMessage.Descriptor
        => Descriptor;

    [System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public FetchEventsRequest()
    {
    }

    [System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public FetchEventsRequest(FetchEventsRequest other) : this()
    {
        // Nested messages are cloned so the copy shares no mutable state with the source; a null
        // stays null.
        sessionId_ = other.sessionId_ != null ? other.sessionId_.Clone() : null;
        clusterId_ = other.clusterId_ != null ? other.clusterId_.Clone() : null;

        // Strings are immutable, so copying the reference is enough. The values pass through
        // setters that reject null, but the source's fields can only hold non-null values.
        Namespace = other.Namespace;
        Kind = other.Kind;
        Name = other.Name;
        _unknownFields = Google.Protobuf.UnknownFieldSet.Clone(other._unknownFields);
    }

    [System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public FetchEventsRequest Clone() => new(this);

    /// <summary>
    /// Starts empty and never becomes null, so the writer, the size count and the hash read Length
    /// without a null check.
    /// </summary>
    private string namespace_ = "";

    [System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public SessionId SessionId
    {
        get => sessionId_;
        set => sessionId_ = value;
    }

    private string kind_ = "";

    [System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public ClusterId ClusterId
    {
        get => clusterId_;
        set => clusterId_ = value;
    }

    private string name_ = "";

    [System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string Namespace
    {
        get => namespace_;
        // CheckNotNull throws ArgumentNullException on null, which keeps the non-null rule the
        // other methods rely on; assign an empty string to clear the field instead.
        set => namespace_ = Google.Protobuf.ProtoPreconditions.CheckNotNull(value, nameof(value));
    }

    [System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string Kind
    {
        get => kind_;
        set => kind_ = Google.Protobuf.ProtoPreconditions.CheckNotNull(value, nameof(value));
    }

    [System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string Name
    {
        get => name_;
        set => name_ = Google.Protobuf.ProtoPreconditions.CheckNotNull(value, nameof(value));
    }

    [System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override bool Equals(object other) => Equals(other as FetchEventsRequest);

    [System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool Equals(FetchEventsRequest other)
    {
        if (ReferenceEquals(other, null))
            return false;

        if (ReferenceEquals(other, this))
            return true;

        // The two-argument static Equals treats two nulls as equal and one null as unequal, and
        // otherwise defers to the nested message's own Equals.
        if (!Equals(SessionId, other.SessionId)) return false;
        if (!Equals(ClusterId, other.ClusterId)) return false;
        if (Namespace != other.Namespace) return false;
        if (Kind != other.Kind) return false;
        if (Name != other.Name) return false;
        // Unknown fields count too, so two messages that differ only in fields this type does not
        // handle are not equal.
        return Equals(_unknownFields, other._unknownFields);
    }

    [System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override int GetHashCode()
    {
        // XOR of the hashes of the set fields, seeded with 1. Unset fields are left out, which
        // agrees with Equals. For example, an instance with only Kind set hashes to 1 ^
        // Kind.GetHashCode().
        var hash = 1;
        if (sessionId_ != null)
            hash ^= SessionId.GetHashCode();

        if (clusterId_ != null)
            hash ^= ClusterId.GetHashCode();

        if (Namespace.Length != 0)
            hash ^= Namespace.GetHashCode();
        if (Kind.Length != 0)
            hash ^= Kind.GetHashCode();
        if (Name.Length != 0)
            hash ^= Name.GetHashCode();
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
        // Each tag byte is the field number shifted left three bits, or'd with wire type 2 for
        // length-delimited data: field 1 gives 10 and field 2 gives 18. The length prefix and the
        // nested bytes follow.
        if (sessionId_ != null)
        {
            output.WriteRawTag(10);
            output.WriteMessage(SessionId);
        }

        if (clusterId_ != null)
        {
            output.WriteRawTag(18);
            output.WriteMessage(ClusterId);
        }

        // Tags 26, 34 and 42 are fields 3, 4 and 5 under the same scheme; an empty string is left
        // out entirely, as proto3 does for default values.
        if (Namespace.Length != 0)
        {
            output.WriteRawTag(26);
            output.WriteString(Namespace);
        }

        if (Kind.Length != 0)
        {
            output.WriteRawTag(34);
            output.WriteString(Kind);
        }

        if (Name.Length != 0)
        {
            output.WriteRawTag(42);
            output.WriteString(Name);
        }

        // Unknown fields are written last, so a message read with fields this type lacks passes
        // them on unchanged.
        if (_unknownFields != null)
            _unknownFields.WriteTo(ref output);
    }

    [System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int CalculateSize()
    {
        // Must count exactly what InternalWriteTo writes: one byte per tag, since field numbers
        // below 16 fit in a single varint byte, plus the length prefix and body. Namespace
        // "default" (7 UTF-8 bytes) adds 1 + 1 + 7 = 9.
        var size = 0;
        if (sessionId_ != null)
            size += 1 + Google.Protobuf.CodedOutputStream.ComputeMessageSize(SessionId);

        if (clusterId_ != null)
            size += 1 + Google.Protobuf.CodedOutputStream.ComputeMessageSize(ClusterId);

        if (Namespace.Length != 0)
            size += 1 + Google.Protobuf.CodedOutputStream.ComputeStringSize(Namespace);
        if (Kind.Length != 0)
            size += 1 + Google.Protobuf.CodedOutputStream.ComputeStringSize(Kind);
        if (Name.Length != 0)
            size += 1 + Google.Protobuf.CodedOutputStream.ComputeStringSize(Name);
        if (_unknownFields != null)
            size += _unknownFields.CalculateSize();
        return size;
    }

    [System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(FetchEventsRequest other)
    {
        // A null source is ignored rather than rejected.
        if (other == null) return;

        if (other.sessionId_ != null)
        {
            // Nested messages merge field by field into the existing instance, which is created
            // only when this side is unset, so values set here but not in other are kept.
            if (sessionId_ == null) SessionId = new();
            SessionId.MergeFrom(other.SessionId);
        }

        if (other.clusterId_ != null)
        {
            if (clusterId_ == null) ClusterId = new();
            ClusterId.MergeFrom(other.ClusterId);
        }

        // A string replaces this side's value only when other's is non-empty, so a merge never
        // clears a string that is already set.
        if (other.Namespace.Length != 0)
            Namespace = other.Namespace;
        if (other.Kind.Length != 0)
            Kind = other.Kind;
        if (other.Name.Length != 0)
            Name = other.Name;
        // Unknown fields from both sides are combined.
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
        // ReadTag returns 0 at the end of the input or the current length limit, which ends the
        // loop.
        while ((tag = input.ReadTag()) != 0)
        {
            // The low three bits of a tag are the wire type, and 4 marks the end of a group, which
            // hands control back to the reader of the enclosing group.
            if ((tag & 7) == 4)
                // Abort on any end group tag.
                return;

            switch (tag)
            {
                default:
                    // Any tag not listed is stored as an unknown field instead of failing. This
                    // includes a known field sent with another wire type, such as field 3 as a
                    // varint (tag 24).
                    _unknownFields =
                        Google.Protobuf.UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
                    break;
                case 10:
                {
                    // If the field occurs more than once, the later occurrence merges into the
                    // instance already read instead of replacing it.
                    if (sessionId_ == null)
                        SessionId = new();
                    input.ReadMessage(SessionId);

                    break;
                }
                case 18:
                {
                    if (clusterId_ == null)
                        ClusterId = new();
                    input.ReadMessage(ClusterId);

                    break;
                }
                case 26:
                {
                    // For string fields, the last occurrence in the input wins.
                    Namespace = input.ReadString();
                    break;
                }
                case 34:
                {
                    Kind = input.ReadString();
                    break;
                }
                case 42:
                {
                    Name = input.ReadString();
                    break;
                }
            }
        }
    }
}
