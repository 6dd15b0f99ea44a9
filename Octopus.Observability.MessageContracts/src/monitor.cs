using pbr = global::Google.Protobuf.Reflection;
namespace Octopus.Observability.MessageContracts {

  #region Enums
  /// <summary>
  /// Numbers differ from SyncStatusCodeResource and are not a fixed offset. For example,
  /// Notapplicable is 2 here but NotApplicable is 3 there, and Insync is 3 here but InSync is 1
  /// there. Map between the two by name, never by integer cast.
  /// </summary>
  public enum SyncStatusCode {
    [pbr::OriginalName("SYNC_STATUS_CODE_UNSPECIFIED")] Unspecified = 0,
    /// <summary>
    /// Used when sync status is unknown. 
    /// </summary>
    [pbr::OriginalName("SYNC_STATUS_CODE_UNKNOWN")] Unknown = 1,
    /// <summary>
    /// Used when sync status is not relevant
    /// </summary>
    [pbr::OriginalName("SYNC_STATUS_CODE_NOTAPPLICABLE")] Notapplicable = 2,
    /// <summary>
    /// Used when resource is in sync with the desired state
    /// </summary>
    [pbr::OriginalName("SYNC_STATUS_CODE_INSYNC")] Insync = 3,
    /// <summary>
    /// Used when resource is not in sync with the desired state
    /// </summary>
    [pbr::OriginalName("SYNC_STATUS_CODE_OUTOFSYNC")] Outofsync = 4,
  }

  /// <summary>
  /// Each name here is one higher than its StatusCodeResource counterpart, for example Healthy is 6
  /// here and 5 there. Unspecified has no counterpart, and an unset protobuf field reads as it.
  /// </summary>
  public enum ResourceStatusCode {
    [pbr::OriginalName("RESOURCE_STATUS_CODE_UNSPECIFIED")] Unspecified = 0,
    /// <summary>
    /// Used when resource status is unknown. 
    /// </summary>
    [pbr::OriginalName("RESOURCE_STATUS_CODE_UNKNOWN")] Unknown = 1,
    /// <summary>
    /// Used when resource has a degraded status. 
    /// </summary>
    [pbr::OriginalName("RESOURCE_STATUS_CODE_DEGRADED")] Degraded = 2,
    /// <summary>
    /// Used when resource could not be found. 
    /// </summary>
    [pbr::OriginalName("RESOURCE_STATUS_CODE_MISSING")] Missing = 3,
    /// <summary>
    /// Used when resource is suspended. 
    /// </summary>
    [pbr::OriginalName("RESOURCE_STATUS_CODE_SUSPENDED")] Suspended = 4,
    /// <summary>
    /// Used when resource is still progressing towards a fully healthy state. 
    /// </summary>
    [pbr::OriginalName("RESOURCE_STATUS_CODE_PROGRESSING")] Progressing = 5,
    /// <summary>
    /// Used when resource is in a healthy state. 
    /// </summary>
    [pbr::OriginalName("RESOURCE_STATUS_CODE_HEALTHY")] Healthy = 6,
    /// <summary>
    /// Used when resource status is not applicable. 
    /// </summary>
    [pbr::OriginalName("RESOURCE_STATUS_CODE_NOTAPPLICABLE")] Notapplicable = 7,
  }

  #endregion

}
