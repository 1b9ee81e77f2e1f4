using System;
using VELNONIA.OzData;
using System.Net.Sockets;
using System.Threading;

namespace VELNONIA.OzDCU
{
    /// <summary>
    /// Base for laser drivers. The abstract methods act on the hardware, while the properties hold
    /// only the latest values a subclass has read back, so they can lag the device by one poll.
    /// </summary>
    public abstract class ALaser: DCUItem
    {
        #region Methods
        public abstract void CheckLaserReady();
        /// <summary>
        /// In QSmartLaser the result is 0 on success or a code naming the step that failed;
        /// stopSignals may be null there and is not consulted.
        /// </summary>
        public abstract int TurnOnLaser(WaitHandle[] stopSignals = null);
        public abstract int TurnOffLaser(WaitHandle[] stopSignals = null);
        #endregion

        #region Properties
        /// <summary>
        /// 激光器类型
        /// </summary>
        public LaserType Type { get; set; }
        /// <summary>
        /// 水冷温度
        /// </summary>
        public float WaterTemperature { get; set; }
        /// <summary>
        /// 晶体温度
        /// </summary>
        public float CrystalTemperature { get; set; }
        /// <summary>
        /// 激光器测量能量
        /// </summary>
        public int MeasuredEnergy { get; set; }

        /// <summary>
        /// 激光实际脉冲频率
        /// </summary>
        public int LaserFreq { get; set; }

        /// <summary>
        /// 用户调Q脉冲计数
        /// </summary>
        public ulong UserShotCount { get; set; }

        /// <summary>
        /// 总调Q脉冲计数
        /// </summary>
        public ulong TotalShotCount { get; set; }

        /// <summary>
        /// 激光器最大可用脉冲数
        /// </summary>
        public ulong MaxShotCount { get; set; }

        /// <summary>
        /// 激光器指向
        /// </summary>
        public bool IsPeaking { get; set; }

        /// <summary>
        /// 激光追踪
        /// </summary>
        public bool IsTracking { get; set; }

        /// <summary>
        /// POWER ON
        /// </summary>
        public bool IsSystemOn { get; set; }

        /// <summary>
        /// 抽运激光输出位
        /// </summary>
        public bool IsPumpOn { get; set; }

        /// <summary>
        /// 激光输出位
        /// </summary>
        public bool IsLaserOn { get; set; }

        /// <summary>
        /// 快门打开
        /// </summary>
        public bool IsShutterOpen { get; set; }

        /// <summary>
        /// 水流量充足
        /// </summary>
        public bool IsWaterFlow { get; set; }

        /// <summary>
        /// 钥匙开关
        /// </summary>
        public bool IsKeyOn { get; set; }

        /// <summary>
        /// 内部水流量故障
        /// </summary>
        public bool IntWaterFlow { get; set; }

        /// <summary>
        /// 内部水温过低/过高故障
        /// </summary>
        public bool IntWaterTemp { get; set; }

        /// <summary>
        /// 内部快门故障
        /// </summary>
        public bool IntShutter { get; set; }

        /// <summary>
        /// 内部水量过低/过高故障
        /// </summary>
        public bool IntWaterLevel { get; set; }

        /// <summary>
        /// 当前状态值
        /// 0-空闲
        /// 1-开机
        /// 2-等待激光
        /// 3-激光（Lamp）
        /// 4-Qswitch指向
        /// 5-光纤指向激光
        /// 6-光纤激光
        /// 7-QSW运行（激光器准备完毕）
        /// 8-QSW停止
        /// 9-光纤停止激光
        /// </summary>
        public int LaserState { get; set; }

        /// <summary>
        /// APM状态
        /// </summary>
        public int APMState { get; set; }
        #endregion
    }
}
