namespace VELNONIA.OzDCU
{
    /// <summary>
    /// All values are plain ints. Path, coupling and termination each use only 0 and 1, so
    /// constants from different groups share values and the compiler cannot tell them apart.
    /// </summary>
    public static class SPCMConst
    {
        /// <summary>
        /// 数据通路为缓冲通路
        /// </summary>
        public const int SPCPath_Buffered = 0x0;
        /// <summary>
        /// 数据通路为0-50M高频通路
        /// </summary>
        public const int SPCPath_HF = 0x1;

        /// <summary>
        /// 交流耦合方式
        /// </summary>
        public const int InputCoupling_AC = 0x1;
        /// <summary>
        /// 直流耦合方式
        /// </summary>
        public const int InputCoupling_DC = 0x0;

        public const int MEM_STEP = 32;
        /// <summary>
        /// 采集触发前保留点数的最小步进
        /// </summary>
        public const int PreTrigger_Min = 16;
        /// <summary>
        /// 采集所点数的步进（不仅仅是点数显示的步进，还确定是否32字节对齐）
        /// </summary>
        public const int PostTrigger_Step = 16;
        /// <summary>
        /// 采集点数的最小步进
        /// </summary>
        public const int SegmentSize_Step = 16;

        /// <summary>
        /// 50欧姆终端
        /// </summary>
        public const int Termination_50ohm = 0x1;
        /// <summary>
        /// 1M欧姆终端
        /// </summary>
        public const int Termination_1Mohm = 0x0;
    }
}
