/*
 * Error codes for monitor errors, with the same names and numbers as the protobuf ErrorCode
 * values.
 */
namespace Octopus.Observability.MessageContracts.Features.Monitor;

public enum MonitorErrorCode
{
    Unspecified = 0,
    Unexpected = 1,
    Conflict = 2,
    NotFound = 3,
}
