/*
 * Converts agent error messages into the server's monitor error types. A null error gives null,
 * and both shapes get their code from MapErrorCode, which maps three known codes one to one and
 * throws on any other.
 */
using System;

namespace Octopus.Observability.Mappers;

public static class MonitorErrorMapper
{
    /// <summary>
    /// Keeps the code as the server enum value, whereas MapMonitorErrorResource stores its name.
    /// </summary>
    public static MessageContracts.Features.Monitor.MonitorError? MapError(MessageContracts.Error? monitorError)
    {
        return monitorError == null ? null : new MessageContracts.Features.Monitor.MonitorError(MapErrorCode(monitorError.Code), monitorError.Message);
    }

    /// <summary>
    /// The code is stored as the name of the server enum value, for example "NotFound", not
    /// as the agent's number.
    /// </summary>
    public static MessageContracts.Features.Monitor.MonitorErrorResource? MapMonitorErrorResource(MessageContracts.Error? monitorError)
    {
        return monitorError == null ? null : new MessageContracts.Features.Monitor.MonitorErrorResource(monitorError.Message, MapErrorCode(monitorError.Code).ToString());
    }

    /// <summary>
    /// Any code other than Unexpected, Conflict and NotFound throws ArgumentOutOfRangeException.
    /// That includes undefined numbers, so both mappers above throw for a non-null error carrying
    /// such a code.
    /// </summary>
    public static MessageContracts.Features.Monitor.MonitorErrorCode MapErrorCode(MessageContracts.ErrorCode errorCode)
    {
        return errorCode switch
        {
            MessageContracts.ErrorCode.Unexpected => MessageContracts.Features.Monitor.MonitorErrorCode.Unexpected,
            MessageContracts.ErrorCode.Conflict => MessageContracts.Features.Monitor.MonitorErrorCode.Conflict,
            MessageContracts.ErrorCode.NotFound => MessageContracts.Features.Monitor.MonitorErrorCode.NotFound,
            _ => throw new ArgumentOutOfRangeException(nameof(errorCode), errorCode, null)
        };
    }
}
