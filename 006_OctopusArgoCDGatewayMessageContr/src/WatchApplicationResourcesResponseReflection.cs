// The generated reflection class for watch_application_resources_response.proto, missing from
// this part: the file descriptor that WatchApplicationResourcesError (MessageTypes[2]) and
// PresentApplicationResource (MessageTypes[3]) name. MessageTypes[0] and [1] (the response and
// its resource list) have no CLR types in this assembly.
using pb = global::Google.Protobuf;
using pbr = global::Google.Protobuf.Reflection;

namespace Octopus.ArgoCD.Gateway.MessageContracts {
  public static partial class WatchApplicationResourcesResponseReflection {

    #region Descriptor
    /// <summary>File descriptor for watch_application_resources_response.proto</summary>
    public static pbr::FileDescriptor Descriptor {
      get { return descriptor; }
    }
    private static pbr::FileDescriptor descriptor;

    static WatchApplicationResourcesResponseReflection() {
      byte[] descriptorData = global::System.Convert.FromBase64String(
          string.Concat(
            "Cip3YXRjaF9hcHBsaWNhdGlvbl9yZXNvdXJjZXNfcmVzcG9uc2UucHJvdG8S",
            "Fm9jdG9wdXMuYXJnb2NkLmdhdGV3YXkiuQEKIVdhdGNoQXBwbGljYXRpb25S",
            "ZXNvdXJjZXNSZXNwb25zZRJBCglyZXNvdXJjZXMYASABKAsyLC5vY3RvcHVz",
            "LmFyZ29jZC5nYXRld2F5LkFwcGxpY2F0aW9uUmVzb3VyY2VzSAASRwoFZXJy",
            "b3IYAiABKAsyNi5vY3RvcHVzLmFyZ29jZC5nYXRld2F5LldhdGNoQXBwbGlj",
            "YXRpb25SZXNvdXJjZXNFcnJvckgAQggKBnJlc3VsdCJlChRBcHBsaWNhdGlv",
            "blJlc291cmNlcxJNChFwcmVzZW50X3Jlc291cmNlcxgBIAMoCzIyLm9jdG9w",
            "dXMuYXJnb2NkLmdhdGV3YXkuUHJlc2VudEFwcGxpY2F0aW9uUmVzb3VyY2Ui",
            "NwoeV2F0Y2hBcHBsaWNhdGlvblJlc291cmNlc0Vycm9yEhUKDWVycm9yX21l",
            "c3NhZ2UYASABKAki7gEKGlByZXNlbnRBcHBsaWNhdGlvblJlc291cmNlEhQK",
            "DHJlc291cmNlX3VpZBgBIAEoCRIMCgRuYW1lGAIgASgJEhwKFGt1YmVybmV0",
            "ZXNfbmFtZXNwYWNlGAMgASgJEg0KBWdyb3VwGAQgASgJEg8KB3ZlcnNpb24Y",
            "BSABKAkSDAoEa2luZBgGIAEoCRIcChRyZXNvdXJjZV9zdGF0dXNfY29kZRgH",
            "IAEoCRIfChdyZXNvdXJjZV9zdGF0dXNfbWVzc2FnZRgIIAEoCRIhChlyZXNv",
            "dXJjZV9zeW5jX3N0YXR1c19jb2RlGAkgASgJQiqqAidPY3RvcHVzLkFyZ29D",
            "RC5HYXRld2F5Lk1lc3NhZ2VDb250cmFjdHNiBnByb3RvMw=="));
      descriptor = pbr::FileDescriptor.FromGeneratedCode(descriptorData,
          new pbr::FileDescriptor[] { },
          new pbr::GeneratedClrTypeInfo(null, null, new pbr::GeneratedClrTypeInfo[] {
            null,
            null,
            new pbr::GeneratedClrTypeInfo(typeof(global::Octopus.ArgoCD.Gateway.MessageContracts.WatchApplicationResourcesError), global::Octopus.ArgoCD.Gateway.MessageContracts.WatchApplicationResourcesError.Parser, new[]{ "ErrorMessage" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Octopus.ArgoCD.Gateway.MessageContracts.PresentApplicationResource), global::Octopus.ArgoCD.Gateway.MessageContracts.PresentApplicationResource.Parser, new[]{ "ResourceUid", "Name", "KubernetesNamespace", "Group", "Version", "Kind", "ResourceStatusCode", "ResourceStatusMessage", "ResourceSyncStatusCode" }, null, null, null, null)
          }));
    }
    #endregion

  }
}
