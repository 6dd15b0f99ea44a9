using pb = global::Google.Protobuf;
using pbr = global::Google.Protobuf.Reflection;

namespace Octopus.ArgoCD.Gateway.MessageContracts {
  [global::System.Diagnostics.DebuggerDisplay("{ToString(),nq}")]
  public sealed class WatchApplicationResourcesError : global::Google.Protobuf.IMessage<WatchApplicationResourcesError>
      , global::System.IEquatable<WatchApplicationResourcesError>
      , pb::IDeepCloneable<WatchApplicationResourcesError>
      , pb::IBufferMessage {
    /// <summary>
    /// One shared parser for all reads; its factory yields a fresh empty instance each time, so
    /// parsed messages never share state.
    /// </summary>
    private static readonly pb::MessageParser<WatchApplicationResourcesError> _parser = new pb::MessageParser<WatchApplicationResourcesError>(() => new WatchApplicationResourcesError());
    private pb::UnknownFieldSet _unknownFields;

    public static pb::MessageParser<WatchApplicationResourcesError> Parser { get { return _parser; } }

    public static pbr::MessageDescriptor Descriptor {
      // Index 2 is this message's position among the file descriptor's message types; reordering
      // messages in the schema changes it, so it must match the declaration order.
      get { return global::Octopus.ArgoCD.Gateway.MessageContracts.WatchApplicationResourcesResponseReflection.Descriptor.MessageTypes[2]; }
    }

    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    public WatchApplicationResourcesError() {
    }

    /// <summary>
    /// Strings are immutable and can be shared; the unknown field set is cloned so that later
    /// merges into the copy do not affect the source.
    /// </summary>
    public WatchApplicationResourcesError(WatchApplicationResourcesError other) : this() {
      errorMessage_ = other.errorMessage_;
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    public WatchApplicationResourcesError Clone() {
      return new WatchApplicationResourcesError(this);
    }

    public const int ErrorMessageFieldNumber = 1;
    private string errorMessage_ = "";
    public string ErrorMessage {
      get { return errorMessage_; }
      set {
        // Null is rejected with ArgumentNullException; clear the field by assigning an empty
        // string.
        errorMessage_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    public override bool Equals(object other) {
      return Equals(other as WatchApplicationResourcesError);
    }
    public bool Equals(WatchApplicationResourcesError other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      if (ErrorMessage != other.ErrorMessage) return false;
      // Unknown fields take part in equality, so two messages with equal known fields but
      // different retained unknown data are not equal.
      return Equals(_unknownFields, other._unknownFields);
    }

    public override int GetHashCode() {
      int hash = 1;
      // Empty strings are left out of the hash so that a default-valued instance hashes the same
      // as one that was never set, consistent with Equals.
      if (ErrorMessage.Length != 0) {
        hash ^= ErrorMessage.GetHashCode();
      }
      if (_unknownFields != null) {
        hash ^= _unknownFields.GetHashCode();
      }
      return hash;
    }

    public override string ToString() {
      // Produces JSON for diagnostics and the debugger display; it is not meant as a stable wire
      // or storage format.
      return pb::JsonFormatter.ToDiagnosticString(this);
    }

    public void WriteTo(pb::CodedOutputStream output) {
      // Routes through the buffer-based InternalWriteTo; CalculateSize must agree with what that
      // method writes, or length-prefixed output built on it breaks.
      output.WriteRawMessage(this);
    }
    void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
      // An empty string is the default and is never written; a reader then sees the field as
      // absent and falls back to the same empty value.
      if (ErrorMessage.Length != 0) {
        output.WriteRawTag(10);
        output.WriteString(ErrorMessage);
      }
      if (_unknownFields != null) {
        _unknownFields.WriteTo(ref output);
      }
    }

    public int CalculateSize() {
      int size = 0;
      if (ErrorMessage.Length != 0) {
        // One byte covers the tag 10; ComputeStringSize adds the length prefix and UTF-8 bytes.
        // For "abc" that is 1 + (1 + 3) = 5 bytes.
        size += 1 + pb::CodedOutputStream.ComputeStringSize(ErrorMessage);
      }
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    public void MergeFrom(WatchApplicationResourcesError other) {
      // A null source is ignored rather than rejected.
      if (other == null) {
        return;
      }
      // Merging copies only non-empty values, so an empty string in the source never clears a
      // value already set here.
      if (other.ErrorMessage.Length != 0) {
        ErrorMessage = other.ErrorMessage;
      }
      _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    public void MergeFrom(pb::CodedInputStream input) {
      // Fields read from the stream replace current values, while unknown fields are appended to
      // those already held.
      input.ReadRawMessage(this);
    }
    void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
      uint tag;
      while ((tag = input.ReadTag()) != 0) {
      // The low three bits of a tag are the wire type; wire type 4 ends a group, so parsing stops
      // and returns control to the enclosing reader.
      if ((tag & 7) == 4) {
        // Abort on any end group tag.
        return;
      }
      switch(tag) {
          // Unrecognised tags are kept rather than dropped, so a message read and written again
          // still carries fields this type does not define.
          default:
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
            break;
          // Tag 10 is field 1 with wire type 2 (1 << 3 | 2), a length-delimited string.
          case 10: {
            ErrorMessage = input.ReadString();
            break;
          }
        }
      }
    }
  }

  [global::System.Diagnostics.DebuggerDisplay("{ToString(),nq}")]
  public sealed class PresentApplicationResource : global::Google.Protobuf.IMessage<PresentApplicationResource>
      , global::System.IEquatable<PresentApplicationResource>
      , pb::IDeepCloneable<PresentApplicationResource>
      , pb::IBufferMessage {
    private static readonly pb::MessageParser<PresentApplicationResource> _parser = new pb::MessageParser<PresentApplicationResource>(() => new PresentApplicationResource());
    private pb::UnknownFieldSet _unknownFields;

    public static pb::MessageParser<PresentApplicationResource> Parser { get { return _parser; } }

    public static pbr::MessageDescriptor Descriptor {
      // Index 3 must match this message's declaration position in the schema file; a mismatch
      // would bind the wrong descriptor for reflection and JSON formatting.
      get { return global::Octopus.ArgoCD.Gateway.MessageContracts.WatchApplicationResourcesResponseReflection.Descriptor.MessageTypes[3]; }
    }

    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    public PresentApplicationResource() {
    }

    /// <summary>
    /// String fields are shared directly since strings are immutable; only the unknown field set
    /// needs a deep copy for the clone to be independent.
    /// </summary>
    public PresentApplicationResource(PresentApplicationResource other) : this() {
      resourceUid_ = other.resourceUid_;
      name_ = other.name_;
      kubernetesNamespace_ = other.kubernetesNamespace_;
      group_ = other.group_;
      version_ = other.version_;
      kind_ = other.kind_;
      resourceStatusCode_ = other.resourceStatusCode_;
      resourceStatusMessage_ = other.resourceStatusMessage_;
      resourceSyncStatusCode_ = other.resourceSyncStatusCode_;
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    public PresentApplicationResource Clone() {
      return new PresentApplicationResource(this);
    }

    public const int ResourceUidFieldNumber = 1;
    private string resourceUid_ = "";
    public string ResourceUid {
      get { return resourceUid_; }
      set {
        // Like every string setter here, null is rejected; the empty string is the "unset" value
        // and is what the encoder omits.
        resourceUid_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    public const int NameFieldNumber = 2;
    private string name_ = "";
    public string Name {
      get { return name_; }
      set {
        name_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    public const int KubernetesNamespaceFieldNumber = 3;
    private string kubernetesNamespace_ = "";
    public string KubernetesNamespace {
      get { return kubernetesNamespace_; }
      set {
        kubernetesNamespace_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    public const int GroupFieldNumber = 4;
    private string group_ = "";
    public string Group {
      get { return group_; }
      set {
        group_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    public const int VersionFieldNumber = 5;
    private string version_ = "";
    public string Version {
      get { return version_; }
      set {
        version_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    public const int KindFieldNumber = 6;
    private string kind_ = "";
    public string Kind {
      get { return kind_; }
      set {
        kind_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    public const int ResourceStatusCodeFieldNumber = 7;
    private string resourceStatusCode_ = "";
    public string ResourceStatusCode {
      get { return resourceStatusCode_; }
      set {
        resourceStatusCode_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    public const int ResourceStatusMessageFieldNumber = 8;
    private string resourceStatusMessage_ = "";
    public string ResourceStatusMessage {
      get { return resourceStatusMessage_; }
      set {
        resourceStatusMessage_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    public const int ResourceSyncStatusCodeFieldNumber = 9;
    private string resourceSyncStatusCode_ = "";
    public string ResourceSyncStatusCode {
      get { return resourceSyncStatusCode_; }
      set {
        resourceSyncStatusCode_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    public override bool Equals(object other) {
      return Equals(other as PresentApplicationResource);
    }
    public bool Equals(PresentApplicationResource other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      if (ResourceUid != other.ResourceUid) return false;
      if (Name != other.Name) return false;
      if (KubernetesNamespace != other.KubernetesNamespace) return false;
      if (Group != other.Group) return false;
      if (Version != other.Version) return false;
      if (Kind != other.Kind) return false;
      if (ResourceStatusCode != other.ResourceStatusCode) return false;
      if (ResourceStatusMessage != other.ResourceStatusMessage) return false;
      if (ResourceSyncStatusCode != other.ResourceSyncStatusCode) return false;
      // Unknown fields take part in equality, so two messages with equal known fields but
      // different retained unknown data are not equal.
      return Equals(_unknownFields, other._unknownFields);
    }

    public override int GetHashCode() {
      int hash = 1;
      // Only non-empty fields contribute. XOR is order-insensitive, so two instances with swapped
      // values in different fields can share a hash; Equals still tells them apart.
      if (ResourceUid.Length != 0) {
        hash ^= ResourceUid.GetHashCode();
      }
      if (Name.Length != 0) {
        hash ^= Name.GetHashCode();
      }
      if (KubernetesNamespace.Length != 0) {
        hash ^= KubernetesNamespace.GetHashCode();
      }
      if (Group.Length != 0) {
        hash ^= Group.GetHashCode();
      }
      if (Version.Length != 0) {
        hash ^= Version.GetHashCode();
      }
      if (Kind.Length != 0) {
        hash ^= Kind.GetHashCode();
      }
      if (ResourceStatusCode.Length != 0) {
        hash ^= ResourceStatusCode.GetHashCode();
      }
      if (ResourceStatusMessage.Length != 0) {
        hash ^= ResourceStatusMessage.GetHashCode();
      }
      if (ResourceSyncStatusCode.Length != 0) {
        hash ^= ResourceSyncStatusCode.GetHashCode();
      }
      if (_unknownFields != null) {
        hash ^= _unknownFields.GetHashCode();
      }
      return hash;
    }

    public override string ToString() {
      return pb::JsonFormatter.ToDiagnosticString(this);
    }

    public void WriteTo(pb::CodedOutputStream output) {
      output.WriteRawMessage(this);
    }
    void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
      // Empty strings are the default and are skipped, so a message with every field empty and no
      // unknown fields encodes to zero bytes.
      if (ResourceUid.Length != 0) {
        output.WriteRawTag(10);
        output.WriteString(ResourceUid);
      }
      if (Name.Length != 0) {
        output.WriteRawTag(18);
        output.WriteString(Name);
      }
      if (KubernetesNamespace.Length != 0) {
        output.WriteRawTag(26);
        output.WriteString(KubernetesNamespace);
      }
      if (Group.Length != 0) {
        output.WriteRawTag(34);
        output.WriteString(Group);
      }
      if (Version.Length != 0) {
        output.WriteRawTag(42);
        output.WriteString(Version);
      }
      if (Kind.Length != 0) {
        output.WriteRawTag(50);
        output.WriteString(Kind);
      }
      if (ResourceStatusCode.Length != 0) {
        output.WriteRawTag(58);
        output.WriteString(ResourceStatusCode);
      }
      if (ResourceStatusMessage.Length != 0) {
        output.WriteRawTag(66);
        output.WriteString(ResourceStatusMessage);
      }
      if (ResourceSyncStatusCode.Length != 0) {
        output.WriteRawTag(74);
        output.WriteString(ResourceSyncStatusCode);
      }
      if (_unknownFields != null) {
        _unknownFields.WriteTo(ref output);
      }
    }

    public int CalculateSize() {
      int size = 0;
      // Every tag here is below 128 and fits in one varint byte, hence the constant 1. A field
      // number above 15 would need a two-byte tag and a change to this count.
      if (ResourceUid.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(ResourceUid);
      }
      if (Name.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(Name);
      }
      if (KubernetesNamespace.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(KubernetesNamespace);
      }
      if (Group.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(Group);
      }
      if (Version.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(Version);
      }
      if (Kind.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(Kind);
      }
      if (ResourceStatusCode.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(ResourceStatusCode);
      }
      if (ResourceStatusMessage.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(ResourceStatusMessage);
      }
      if (ResourceSyncStatusCode.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(ResourceSyncStatusCode);
      }
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    public void MergeFrom(PresentApplicationResource other) {
      // A null source is ignored rather than rejected.
      if (other == null) {
        return;
      }
      // A field is overwritten only when the source holds a non-empty value; empty fields in the
      // source leave this instance's values untouched.
      if (other.ResourceUid.Length != 0) {
        ResourceUid = other.ResourceUid;
      }
      if (other.Name.Length != 0) {
        Name = other.Name;
      }
      if (other.KubernetesNamespace.Length != 0) {
        KubernetesNamespace = other.KubernetesNamespace;
      }
      if (other.Group.Length != 0) {
        Group = other.Group;
      }
      if (other.Version.Length != 0) {
        Version = other.Version;
      }
      if (other.Kind.Length != 0) {
        Kind = other.Kind;
      }
      if (other.ResourceStatusCode.Length != 0) {
        ResourceStatusCode = other.ResourceStatusCode;
      }
      if (other.ResourceStatusMessage.Length != 0) {
        ResourceStatusMessage = other.ResourceStatusMessage;
      }
      if (other.ResourceSyncStatusCode.Length != 0) {
        ResourceSyncStatusCode = other.ResourceSyncStatusCode;
      }
      _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    public void MergeFrom(pb::CodedInputStream input) {
      // Fields read from the stream replace current values, while unknown fields are appended to
      // those already held.
      input.ReadRawMessage(this);
    }
    void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
      uint tag;
      while ((tag = input.ReadTag()) != 0) {
      // The low three bits of a tag are the wire type; wire type 4 ends a group, so parsing stops
      // and returns control to the enclosing reader.
      if ((tag & 7) == 4) {
        // Abort on any end group tag.
        return;
      }
      switch(tag) {
          // Unrecognised tags are kept rather than dropped, so a message read and written again
          // still carries fields this type does not define.
          default:
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
            break;
          // Each case is (field number << 3) | 2: field 1 gives 10, field 2 gives 18, up to field
          // 9 giving 74. Renumbering a field means changing its case, its raw tag in
          // InternalWriteTo and its constant together.
          case 10: {
            ResourceUid = input.ReadString();
            break;
          }
          case 18: {
            Name = input.ReadString();
            break;
          }
          case 26: {
            KubernetesNamespace = input.ReadString();
            break;
          }
          case 34: {
            Group = input.ReadString();
            break;
          }
          case 42: {
            Version = input.ReadString();
            break;
          }
          case 50: {
            Kind = input.ReadString();
            break;
          }
          case 58: {
            ResourceStatusCode = input.ReadString();
            break;
          }
          case 66: {
            ResourceStatusMessage = input.ReadString();
            break;
          }
          case 74: {
            ResourceSyncStatusCode = input.ReadString();
            break;
          }
        }
      }
    }
  }

  public sealed partial class WatchApplicationResourcesResponse : pb::IMessage<WatchApplicationResourcesResponse>
  #if !GOOGLE_PROTOBUF_REFSTRUCT_COMPATIBILITY_MODE
      , pb::IBufferMessage
  #endif
  {
    private static readonly pb::MessageParser<WatchApplicationResourcesResponse> _parser = new pb::MessageParser<WatchApplicationResourcesResponse>(() => new WatchApplicationResourcesResponse());
    private pb::UnknownFieldSet _unknownFields;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pb::MessageParser<WatchApplicationResourcesResponse> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pbr::MessageDescriptor Descriptor {
      get { return global::Octopus.ArgoCD.Gateway.MessageContracts.WatchApplicationResourcesResponseReflection.Descriptor.MessageTypes[0]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public WatchApplicationResourcesResponse() {
      OnConstruction();
    }

    partial void OnConstruction();

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public WatchApplicationResourcesResponse(WatchApplicationResourcesResponse other) : this() {
      switch (other.ResultCase) {
        case ResultOneofCase.Results:
          Results = other.Results.Clone();
          break;
        case ResultOneofCase.Error:
          Error = other.Error.Clone();
          break;
      }

      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public WatchApplicationResourcesResponse Clone() {
      return new WatchApplicationResourcesResponse(this);
    }

    /// <summary>Field number for the "results" field.</summary>
    public const int ResultsFieldNumber = 1;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::Octopus.ArgoCD.Gateway.MessageContracts.ApplicationResources Results {
      get { return resultCase_ == ResultOneofCase.Results ? (global::Octopus.ArgoCD.Gateway.MessageContracts.ApplicationResources) result_ : null; }
      set {
        result_ = value;
        resultCase_ = value == null ? ResultOneofCase.None : ResultOneofCase.Results;
      }
    }

    /// <summary>Field number for the "error" field.</summary>
    public const int ErrorFieldNumber = 2;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::Octopus.ArgoCD.Gateway.MessageContracts.WatchApplicationResourcesError Error {
      get { return resultCase_ == ResultOneofCase.Error ? (global::Octopus.ArgoCD.Gateway.MessageContracts.WatchApplicationResourcesError) result_ : null; }
      set {
        result_ = value;
        resultCase_ = value == null ? ResultOneofCase.None : ResultOneofCase.Error;
      }
    }

    private object result_;
    /// <summary>Enum of possible cases for the "result" oneof.</summary>
    public enum ResultOneofCase {
      None = 0,
      Results = 1,
      Error = 2,
    }
    private ResultOneofCase resultCase_ = ResultOneofCase.None;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public ResultOneofCase ResultCase {
      get { return resultCase_; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void ClearResult() {
      resultCase_ = ResultOneofCase.None;
      result_ = null;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override bool Equals(object other) {
      return Equals(other as WatchApplicationResourcesResponse);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool Equals(WatchApplicationResourcesResponse other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      if (!object.Equals(Results, other.Results)) return false;
      if (!object.Equals(Error, other.Error)) return false;
      if (ResultCase != other.ResultCase) return false;
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override int GetHashCode() {
      int hash = 1;
      if (resultCase_ == ResultOneofCase.Results) hash ^= Results.GetHashCode();
      if (resultCase_ == ResultOneofCase.Error) hash ^= Error.GetHashCode();
      hash ^= (int) resultCase_;
      if (_unknownFields != null) {
        hash ^= _unknownFields.GetHashCode();
      }
      return hash;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override string ToString() {
      return pb::JsonFormatter.ToDiagnosticString(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void WriteTo(pb::CodedOutputStream output) {
    #if !GOOGLE_PROTOBUF_REFSTRUCT_COMPATIBILITY_MODE
      output.WriteRawMessage(this);
    #else
      if (resultCase_ == ResultOneofCase.Results) {
        output.WriteRawTag(10);
        output.WriteMessage(Results);
      }
      if (resultCase_ == ResultOneofCase.Error) {
        output.WriteRawTag(18);
        output.WriteMessage(Error);
      }
      if (_unknownFields != null) {
        _unknownFields.WriteTo(output);
      }
    #endif
    }

    #if !GOOGLE_PROTOBUF_REFSTRUCT_COMPATIBILITY_MODE
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
      if (resultCase_ == ResultOneofCase.Results) {
        output.WriteRawTag(10);
        output.WriteMessage(Results);
      }
      if (resultCase_ == ResultOneofCase.Error) {
        output.WriteRawTag(18);
        output.WriteMessage(Error);
      }
      if (_unknownFields != null) {
        _unknownFields.WriteTo(ref output);
      }
    }
    #endif

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int CalculateSize() {
      int size = 0;
      if (resultCase_ == ResultOneofCase.Results) {
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(Results);
      }
      if (resultCase_ == ResultOneofCase.Error) {
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(Error);
      }
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(WatchApplicationResourcesResponse other) {
      if (other == null) {
        return;
      }
      switch (other.ResultCase) {
        case ResultOneofCase.Results:
          if (Results == null) {
            Results = new global::Octopus.ArgoCD.Gateway.MessageContracts.ApplicationResources();
          }
          Results.MergeFrom(other.Results);
          break;
        case ResultOneofCase.Error:
          if (Error == null) {
            Error = new global::Octopus.ArgoCD.Gateway.MessageContracts.WatchApplicationResourcesError();
          }
          Error.MergeFrom(other.Error);
          break;
      }

      _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(pb::CodedInputStream input) {
    #if !GOOGLE_PROTOBUF_REFSTRUCT_COMPATIBILITY_MODE
      input.ReadRawMessage(this);
    #else
      uint tag;
      while ((tag = input.ReadTag()) != 0) {
        switch(tag) {
          default:
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, input);
            break;
          case 10: {
            global::Octopus.ArgoCD.Gateway.MessageContracts.ApplicationResources subBuilder = new global::Octopus.ArgoCD.Gateway.MessageContracts.ApplicationResources();
            if (resultCase_ == ResultOneofCase.Results) {
              subBuilder.MergeFrom(Results);
            }
            input.ReadMessage(subBuilder);
            Results = subBuilder;
            break;
          }
          case 18: {
            global::Octopus.ArgoCD.Gateway.MessageContracts.WatchApplicationResourcesError subBuilder = new global::Octopus.ArgoCD.Gateway.MessageContracts.WatchApplicationResourcesError();
            if (resultCase_ == ResultOneofCase.Error) {
              subBuilder.MergeFrom(Error);
            }
            input.ReadMessage(subBuilder);
            Error = subBuilder;
            break;
          }
        }
      }
    #endif
    }

    #if !GOOGLE_PROTOBUF_REFSTRUCT_COMPATIBILITY_MODE
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
      uint tag;
      while ((tag = input.ReadTag()) != 0) {
        switch(tag) {
          default:
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
            break;
          case 10: {
            global::Octopus.ArgoCD.Gateway.MessageContracts.ApplicationResources subBuilder = new global::Octopus.ArgoCD.Gateway.MessageContracts.ApplicationResources();
            if (resultCase_ == ResultOneofCase.Results) {
              subBuilder.MergeFrom(Results);
            }
            input.ReadMessage(subBuilder);
            Results = subBuilder;
            break;
          }
          case 18: {
            global::Octopus.ArgoCD.Gateway.MessageContracts.WatchApplicationResourcesError subBuilder = new global::Octopus.ArgoCD.Gateway.MessageContracts.WatchApplicationResourcesError();
            if (resultCase_ == ResultOneofCase.Error) {
              subBuilder.MergeFrom(Error);
            }
            input.ReadMessage(subBuilder);
            Error = subBuilder;
            break;
          }
        }
      }
    }
    #endif

  }
}
