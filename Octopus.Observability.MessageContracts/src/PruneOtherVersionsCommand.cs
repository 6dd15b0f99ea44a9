/*
 * Holds a protobuf message made only of three nested messages (an application instance id, a
 * cluster id and a version) and converts it to and from the wire format. Writing runs WriteTo →
 * WriteRawMessage → InternalWriteTo, and CalculateSize gives the matching byte count. Reading runs
 * Parser or MergeFrom(CodedInputStream) → ReadRawMessage → InternalMergeFrom. A null field means
 * unset everywhere: writing, sizing, hashing and merging all skip it, and a read or merge creates
 * the nested instance on demand. Unrecognised wire fields are kept in _unknownFields and written
 * back out.
 */
using System.Diagnostics;
using Google.Protobuf;

namespace Octopus.Observability.MessageContracts;

[OctopusServerInitiated]
[DebuggerDisplay("{ToString(),nq}")]
public sealed class PruneOtherVersionsCommand : IHasClusterId, IMessage<PruneOtherVersionsCommand>, IMessage, System.IEquatable<PruneOtherVersionsCommand>, IDeepCloneable<PruneOtherVersionsCommand>, IBufferMessage
{
    /// <summary>
    /// Null until an unhandled tag is read or a merge brings unknown fields in; each use checks for
    /// null first.
    /// </summary>
    private Google.Protobuf.UnknownFieldSet _unknownFields;

    /// <summary>Field number for the "application_instance_id" field.</summary>
    public const int ApplicationInstanceIdFieldNumber = 1;
    /// <summary>
    /// Null until set, read or merged in; the setter accepts null, which clears the field.
    /// </summary>
    private ApplicationInstanceId applicationInstanceId_;

    /// <summary>Field number for the "cluster_id" field.</summary>
    public const int ClusterIdFieldNumber = 2;
    private ClusterId clusterId_;

    /// <summary>Field number for the "version" field.</summary>
    public const int VersionFieldNumber = 3;
    /// <summary>
    /// Version here is the nested message type with its own Clone and MergeFrom, not
    /// System.Version, since System is not imported in this file.
    /// </summary>
    private Version version_;

    /// <summary>
    /// One shared parser builds each instance through the parameterless constructor and merges the
    /// input into it.
    /// </summary>
    static readonly MessageParser<PruneOtherVersionsCommand> _parser =
        new(() => new PruneOtherVersionsCommand());

    [System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static MessageParser<PruneOtherVersionsCommand> Parser => _parser;

    /// <summary>
    /// The schema is the fifth message type (index 4) in CommandsServiceReflection's file
    /// descriptor, so the index must follow that file's declaration order.
    /// </summary>
    [System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static global::Google.Protobuf.Reflection.MessageDescriptor Descriptor
        => CommandsServiceReflection.Descriptor.MessageTypes[4];

    [System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    Google.Protobuf.Reflection.MessageDescriptor IMessage.Descriptor
        => Descriptor;

    [System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public PruneOtherVersionsCommand()
    {
    }

    [System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public PruneOtherVersionsCommand(PruneOtherVersionsCommand other) : this()
    {
        // Each nested message is deep-cloned, so later edits to the copy never reach the source; a
        // null stays null.
        applicationInstanceId_ = other.applicationInstanceId_ != null ? other.applicationInstanceId_.Clone() : null;
        clusterId_ = other.clusterId_ != null ? other.clusterId_.Clone() : null;
        version_ = other.version_ != null ? other.version_.Clone() : null;
        _unknownFields = Google.Protobuf.UnknownFieldSet.Clone(other._unknownFields);
    }

    [System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public PruneOtherVersionsCommand Clone() => new(this);

    [System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public ApplicationInstanceId ApplicationInstanceId
    {
        get => applicationInstanceId_;
        set => applicationInstanceId_ = value;
    }

    [System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public ClusterId ClusterId
    {
        get => clusterId_;
        set => clusterId_ = value;
    }

    [System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public Version Version
    {
        get => version_;
        set => version_ = value;
    }

    [System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override bool Equals(object other) => Equals(other as PruneOtherVersionsCommand);

    [System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool Equals(PruneOtherVersionsCommand other)
    {
        if (ReferenceEquals(other, null))
            return false;

        if (ReferenceEquals(other, this))
            return true;

        // The static Equals treats two nulls as equal and otherwise defers to each nested
        // message's own Equals.
        if (!Equals(ApplicationInstanceId, other.ApplicationInstanceId)) return false;
        if (!Equals(ClusterId, other.ClusterId)) return false;
        if (!Equals(Version, other.Version)) return false;
        // Unknown fields count too, so messages that differ only in unhandled fields are not
        // equal.
        return Equals(_unknownFields, other._unknownFields);
    }

    [System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override int GetHashCode()
    {
        // Starts at 1 and XORs in the hash of each non-null part; an instance with only ClusterId
        // set hashes to 1 ^ ClusterId.GetHashCode().
        var hash = 1;
        if (applicationInstanceId_ != null)
            hash ^= ApplicationInstanceId.GetHashCode();

        if (clusterId_ != null)
            hash ^= ClusterId.GetHashCode();

        if (version_ != null)
            hash ^= Version.GetHashCode();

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
        // Tags 10, 18 and 26 are fields 1, 2 and 3 with wire type 2 (field << 3 | 2); each tag is
        // followed by a length prefix and the nested bytes.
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

        if (version_ != null)
        {
            output.WriteRawTag(26);
            output.WriteMessage(Version);
        }

        // Unknown fields are written last, so fields this type lacks pass through unchanged.
        if (_unknownFields != null)
            _unknownFields.WriteTo(ref output);
    }

    [System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int CalculateSize()
    {
        // Counts what InternalWriteTo writes: one tag byte per field plus ComputeMessageSize,
        // which includes the length prefix. A 20-byte nested message adds 1 + 1 + 20 = 22.
        var size = 0;
        if (applicationInstanceId_ != null)
            size += 1 + Google.Protobuf.CodedOutputStream.ComputeMessageSize(ApplicationInstanceId);

        if (clusterId_ != null)
            size += 1 + Google.Protobuf.CodedOutputStream.ComputeMessageSize(ClusterId);

        if (version_ != null)
            size += 1 + Google.Protobuf.CodedOutputStream.ComputeMessageSize(Version);

        if (_unknownFields != null)
            size += _unknownFields.CalculateSize();
        return size;
    }

    [System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(PruneOtherVersionsCommand other)
    {
        // A null source is a no-op.
        if (other == null)
            return;

        // Nested values merge into any instance already here, so fields set on this side but unset
        // in other survive.
        if (other.applicationInstanceId_ != null)
        {
            if (applicationInstanceId_ == null)
                ApplicationInstanceId = new ApplicationInstanceId();

            ApplicationInstanceId.MergeFrom(other.ApplicationInstanceId);
        }

        if (other.clusterId_ != null)
        {
            if (clusterId_ == null)
                ClusterId = new ClusterId();

            ClusterId.MergeFrom(other.ClusterId);
        }

        if (other.version_ != null)
        {
            if (version_ == null)
                Version = new Version();

            Version.MergeFrom(other.Version);
        }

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
        // The loop ends when ReadTag returns 0 at the end of the input or the current length
        // limit.
        while ((tag = input.ReadTag()) != 0)
        {
            if ((tag & 7) == 4)
                // Abort on any end group tag.
                return;

            switch (tag)
            {
                // Any other tag, such as field 3 sent with wire type 0 (tag 24), is kept as an
                // unknown field instead of failing.
                default:
                    _unknownFields =
                        Google.Protobuf.UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
                    break;
                case 10:
                {
                    // If the field occurs more than once, later occurrences merge into the same
                    // instance, as in MergeFrom, rather than replacing it.
                    if (applicationInstanceId_ == null)
                        ApplicationInstanceId = new ApplicationInstanceId();

                    input.ReadMessage(ApplicationInstanceId);

                    break;
                }
                case 18:
                {
                    if (clusterId_ == null)
                        ClusterId = new ClusterId();

                    input.ReadMessage(ClusterId);

                    break;
                }
                case 26:
                {
                    if (version_ == null)
                        Version = new Version();

                    input.ReadMessage(Version);

                    break;
                }
            }
        }
    }
}
