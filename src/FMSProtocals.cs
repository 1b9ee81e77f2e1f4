/*
 * Defines byte-valued enums for FMS protocol state, motor mode, motor state, origin state and
 * pan-tilt results; only the result enum is meant to combine flags.
 */
using System;
using System.Runtime;
using LidarWare.Tools;

namespace VELNONIA.OzDCU
{
    /// <summary>
    /// FMS协议的状态
    /// </summary>
    public enum FMSState
    {
        Invalid = 0x00,

        Head1stByte = 0x01
    }

    public enum MotoMode : byte
    {
        AngleMode = 0x01,
        SpeedMode = 0x03,
        ResetMode = 0x06
    }

    public enum MotoState : byte
    {
        MotorFault = 0x00,
        Turnning = 0x01,
        Stoped = 0x02
    }

    public enum MotoOriginState : byte
    {
        NoReseted = 0x00,
        Reseted = 0x01
    }

    [Flags]
    public enum PanTiltOperationResult : byte
    {
        /// <summary>
        /// OK is zero, meaning no flag is set, and the other values are single bits that can
        /// combine; for example, 0x2 | 0x4 = 0x6 reports both limits.
        /// </summary>
        OK = 0x0,
        Faild = 0x1,
        PanLimitedReached = 0x2,
        TiltLimitedReached = 0x4,
        Canceled = 0x8
    }
}
