/*
 * Holds the per-channel input configuration for the digitizer and the set of four channels that
 * Init reads from, or writes to, its XML settings file. A plain ChannelSetting defaults to
 * Termination_1Mohm, whereas SPCADCardSettings switches all four channels to Termination_50ohm, so
 * the defaults depend on which type creates them.
 */
namespace VELNONIA.OzDCU
{
    public class ChannelSetting
    {
        public ChannelSetting()
        {
            NegtiveCurrent = true;
            InputRange = 5000;
            InputOffset = 0;
            InputTermination = SPCMConst.Termination_1Mohm;
        }
        /// <summary>
        /// InputRange is written to the amplifier register and also serves as the full-scale factor
        /// when samples are scaled; InputOffset adds that many percent of InputRange.
        /// </summary>
        public int InputRange { get; set; }
        public int InputOffset { get; set; }
        public int InputTermination { get; set; }
        public bool NegtiveCurrent { get; set; }
    }

    public class SPCADCardSettings
    {
        public SPCADCardSettings()
        {
            CH0Setting = new ChannelSetting();
            CH1Setting = new ChannelSetting();
            CH2Setting = new ChannelSetting();
            CH3Setting = new ChannelSetting();
            CH0Setting.InputTermination = SPCMConst.Termination_50ohm;
            CH1Setting.InputTermination = SPCMConst.Termination_50ohm;
            CH2Setting.InputTermination = SPCMConst.Termination_50ohm;
            CH3Setting.InputTermination = SPCMConst.Termination_50ohm;
        }
        public ChannelSetting CH0Setting { get; set; }
        public ChannelSetting CH1Setting { get; set; }
        public ChannelSetting CH2Setting { get; set; }
        public ChannelSetting CH3Setting { get; set; }
    }

}
