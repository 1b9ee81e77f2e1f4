/*
 * Device states. Values follow declaration order, from Invalid = 0 to UINIT = 16, so reordering
 * the members changes their numbers.
 */
namespace LidarWare.Tools
{
    /// <summary>
    /// 设备状态
    /// </summary>
    public enum ItemStatu
    {
        Invalid,
        Initializing,
        Initialized,
        Loading,
        Idle,
        Connecting,
        STARTING,
        Busy,
        Running,
        RUNNING,
        Error,
        Faulted,
        FAULT,
        Stop,
        Stoped,
        Stopped,
        UINIT
    }
}
