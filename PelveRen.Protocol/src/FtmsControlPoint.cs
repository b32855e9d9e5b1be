namespace PelveRen.Protocol;

/// <summary>
/// The result code a trainer answers a Control Point write with.
/// </summary>
public enum ControlPointResult : byte
{
    /// <summary>
    /// Values equal the result byte as sent, and an unlisted byte still casts without error.
    /// </summary>
    Success = 0x01,
    OpCodeNotSupported = 0x02,
    InvalidParameter = 0x03,
    OperationFailed = 0x04,
    ControlNotPermitted = 0x05,
}

public readonly record struct ControlPointResponse(byte RequestOpCode, ControlPointResult Result);
