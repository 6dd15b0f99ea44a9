/*
 * Protobuf error codes; each member carries its wire name through OriginalName so protobuf
 * reflection can map between the two names.
 */
using pbr = global::Google.Protobuf.Reflection;
namespace Octopus.Observability.MessageContracts {

  #region Enums
  public enum ErrorCode {
    [pbr::OriginalName("ERROR_CODE_UNSPECIFIED")] Unspecified = 0,
    [pbr::OriginalName("ERROR_CODE_UNEXPECTED")] Unexpected = 1,
    [pbr::OriginalName("ERROR_CODE_CONFLICT")] Conflict = 2,
    [pbr::OriginalName("ERROR_CODE_NOT_FOUND")] NotFound = 3,
  }

  #endregion

}
