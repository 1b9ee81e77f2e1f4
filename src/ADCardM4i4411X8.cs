/*
 * Drives a four-channel digitizer card through the Spcm driver to record range-resolved signals.
 * The constructor derives the sampling rate and the sample count from a range resolution and a
 * maximum range. Init loads per-channel settings from an XML file beside the application and sets
 * the card up for hardware averaging. Capture then starts an acquisition, polls until the card is
 * ready, copies the averaged data by DMA into a pinned byte buffer and converts it into the four
 * float arrays A to D. InitCardSingle and SingleCapture form a separate single-shot pair that
 * returns raw 16-bit samples. The device handle, the pinned buffer and the output arrays are state
 * shared by all of these calls.
 */
using System;
using System.Threading;
using System.Runtime.InteropServices;
using LidarWare.Tools;
using System.IO;

using Common.Log;
using Spcm;
namespace VELNONIA.OzDCU
{
    public class ADCardM4i4411X8 : DCUItem
    {
        /// <summary>
        /// Used both to derive the sampling rate from the wanted resolution and to turn the card's
        /// reported rate back into a bin size; the factor 2 accounts for the round trip, so 15 m
        /// needs 3e8 / 15 / 2 = 10,000,000 samples per second.
        /// </summary>
        public static float LightSpeed = 3e8f; // m/s
        /// <summary>
        /// Driver handle from spcm_hOpen; IntPtr.Zero means not opened, and Release only closes it
        /// when it is non-zero.
        /// </summary>
        IntPtr _hDevice = IntPtr.Zero;

        /// <summary>
        /// Requested rate and number of range bins, both computed by UpdateByResolution; with the
        /// defaults, 30000 / 15 gives 2000 samples per channel.
        /// </summary>
        int _sampleRate;
        int _dataLength = 0;

        /// <summary>
        /// Rate the card reports after it has been set, and the bin size that rate implies;
        /// RealResolution differs from Resolution whenever the reported rate differs from the
        /// requested one.
        /// </summary>
        int _realSampleRate;
        float _realResolution;

        float _resolution = 15f; // 15 m
        float _maxRange = 30000f; // 30 km

        /// <summary>
        /// Latest capture per channel, _dataLength values each; the same array instances are
        /// overwritten by every capture and are only reallocated when _dataLength changes, so a
        /// caller holding a reference sees the next capture's values.
        /// </summary>
        public float[] A { get { return _a; } }
        public float[] B { get { return _b; } }
        public float[] C { get { return _c; }}
        public float[] D { get { return _d; } }

        float[] _a;
        float[] _b;
        float[] _c;
        float[] _d;

        /// <summary>
        /// _postTrigger is _dataLength rounded up to the driver's post-trigger step, and _segSize
        /// adds the minimum pre-trigger samples; in averaging mode _memSize equals _segSize, so
        /// there is a single segment.
        /// </summary>
        long _memSize;
        long _segSize;
        long _postTrigger;


        /// <summary>
        /// Byte buffer pinned through _hBuf so that its address, kept in _pBuffer, stays valid
        /// while the driver writes into it by DMA; it is reallocated only when the transfer size
        /// changes.
        /// </summary>
        byte [] _nData;
        IntPtr _pBuffer;
        GCHandle _hBuf;
        /// <summary>
        /// Read from the card's DC level register at init and used as the divisor when averaged
        /// samples are scaled to the input range.
        /// </summary>
        int _dcLevel;

        /// <summary>
        /// Number of triggers averaged per capture; SetupMemAVG writes it to the card, and
        /// MultiCapture also divides the summed samples and the progress by it, so it must not
        /// change between Init and Capture.
        /// </summary>
        public int AccCount{ get;set;}

        /// <summary>
        /// Per-channel multipliers applied after scaling; nothing here changes them, so at 1 they
        /// leave the values as they are.
        /// </summary>
        double[] _adCorFac = {1,1,1,1};

        public float RealResolution { get { return _realResolution; }}
        #region DCU APIs
        /// <summary>
        /// Sets the identity, default channel settings and a trigger level of 1500, then derives
        /// the rate and sample count from the default 15 m resolution.
        /// </summary>
        public ADCardM4i4411X8()
        {
            Name = "采集卡";
            ID = DCUItemIDs.ADCard;
            AccCount = 1;
            CH0Setting = new ChannelSetting();
            CH1Setting = new ChannelSetting();
            CH2Setting = new ChannelSetting();
            CH3Setting = new ChannelSetting();
            TriggerLevel = 1500;

            UpdateByResolution();
        }

        /// <summary>
        /// Reads SPCMM4i4411X8.settings from the application base folder, creating it with defaults
        /// the first time so that later runs read it back; returns 0 or the error code of the first
        /// failing checked init step.
        /// </summary>
        public int Init()
        {
            SPCADCardSettings settings = null;
            string settingFilename = Path.Combine(AppDomain.CurrentDomain.SetupInformation.ApplicationBase, "SPCMM4i4411X8.settings");
            if (File.Exists(settingFilename))
            {
                settings = Serializer.FromXMLFile<SPCADCardSettings>(settingFilename);
            }
            else
            {
                settings = new SPCADCardSettings();
                Serializer.ToXMLFile(settings, settingFilename);
            }

            // Only the channel settings come from the file; TriggerLevel, AccCount and Resolution
            // keep whatever values the object already has.
            CH0Setting = settings.CH0Setting;
            CH1Setting = settings.CH1Setting;
            CH2Setting = settings.CH2Setting;
            CH3Setting = settings.CH3Setting;
            return InitCardMultiAVG();
        }
        /// <summary>
        /// Always takes the averaging path, so Init must have configured the card first; returns 0
        /// or an ErrorCode value.
        /// </summary>
        public int Capture(WaitHandle sigStop)
        {
            return MultiCapture(sigStop);
        }
        /// <summary>
        /// Closes the card and unpins the transfer buffer; the output arrays A to D keep their last
        /// values.
        /// </summary>
        public void Release()
        {
            if (_hDevice != IntPtr.Zero)
                Spcm.Drv.spcm_vClose(_hDevice);
            if (_hBuf.IsAllocated)
                _hBuf.Free();
            _nData = null;
        }
        #endregion

        #region private methods
        /// <summary>
        /// Configures averaged acquisition in a fixed order: open the card, allocate the outputs,
        /// reset, read the DC level, select average mode, enable four channels on the internal PLL
        /// clock, set and read back the rate, then set up the trigger, the channels and the memory.
        /// </summary>
        int InitCardMultiAVG()
        {
            #region open card
            _hDevice = Spcm.Drv.spcm_hOpen("/dev/spcm0");

            if (_hDevice == IntPtr.Zero)
                return OzDCU.ErrorCode.InitADCardFailed;
            #endregion

            #region Malloc data buffer
            // The output arrays are resized only when the sample count has changed, for example
            // after Resolution was set; otherwise they are reused.
            if (_a == null || _a.Length != _dataLength)
            {
                _a = new float[_dataLength];
                _b = new float[_dataLength];
                _c = new float[_dataLength];
                _d = new float[_dataLength];
            }
            #endregion
            uint dwErrorCode;

            #region check card stopped
            // The reset is issued before any configuration, so all of the following writes start
            // from a reset card.
            dwErrorCode = Spcm.Drv.spcm_dwSetParam_i32(_hDevice, SPC_REGS0.SPC_M2CMD, SPC_M2CMDS.M2CMD_CARD_RESET);
            #endregion

            #region Set DC Level
            // _dcLevel must be read here, before any capture, because the amplitude correction
            // divides by it; a zero value would turn every sample into an infinite or NaN float
            // rather than throwing.
            dwErrorCode = Spcm.Drv.spcm_dwGetParam_i32(_hDevice, SPC_REGS0.SPC_DCLEVEL, ref _dcLevel);
            #endregion

            #region set mode, Setting AVG
            
            dwErrorCode = Spcm.Drv.spcm_dwSetParam_i32(_hDevice, SPC_REGS0.SPC_CARDMODE, SPC_CARDMODES.SPC_REC_AVERAGE);
            if (dwErrorCode != 0){ return OzDCU.ErrorCode.SetSampleRateFailed; }

            #endregion

            #region Set Channels
            dwErrorCode = Spcm.Drv.spcm_dwSetParam_i32(_hDevice, SPC_REGS0.SPC_CHENABLE, (int)SPC_CH_ENABLES.CHANNEL4);

            dwErrorCode = Spcm.Drv.spcm_dwSetParam_i32(_hDevice, SPC_REGS0.SPC_CLOCKMODE, (int)SPC_CLOCKMODES.SPC_CM_INTPLL);
            #endregion

            #region Sample
            // The requested rate comes from the resolution, while _realResolution uses the rate
            // read back; for example, 10,000,000 read back gives 3e8 / 10,000,000 / 2 = 15 m.
            dwErrorCode = Spcm.Drv.spcm_dwSetParam_i32(_hDevice, SPC_REGS0.SPC_SAMPLERATE, SamplingRate);
            dwErrorCode = Spcm.Drv.spcm_dwGetParam_i32(_hDevice, SPC_REGS0.SPC_SAMPLERATE, ref _realSampleRate);
            _realResolution = LightSpeed / _realSampleRate / 2;

            if (dwErrorCode != 0)
                return OzDCU.ErrorCode.SetSampleRateFailed;
            #endregion

            #region Setup Trigger
            dwErrorCode = SetupTrigger();
            if (dwErrorCode != 0) return OzDCU.ErrorCode.InitADCardSetupTriggerFailed;
            #endregion

            #region Setup Channel 0
            dwErrorCode = InitCH0();
            if (dwErrorCode != 0) return OzDCU.ErrorCode.InitCH0Failed;
            #endregion

            #region Setup Channel 1
            dwErrorCode = InitCH1();
            if (dwErrorCode != 0) return OzDCU.ErrorCode.InitCH1Failed;
            #endregion

            #region Setup Channel 2
            dwErrorCode = InitCH2();
            if (dwErrorCode != 0) return OzDCU.ErrorCode.InitCH2Failed;
            #endregion

            #region Setup Channel 3
            dwErrorCode = InitCH3();
            if (dwErrorCode != 0) return OzDCU.ErrorCode.InitCH3Failed;
            #endregion

            #region Setup Memory Size
            dwErrorCode = SetupMemAVG();
            if (dwErrorCode != 0) return OzDCU.ErrorCode.SetupMemoryAverageModeFailed;
            #endregion

            return 0;

        }

        /// <summary>
        /// Starts the card with triggers enabled and polls every 500 ms until the ready bit is set,
        /// updating AcqProgress from the trigger count. A set sigStop or a failed register read
        /// stops the card and returns an error code. It then copies one segment by DMA and converts
        /// it into averaged, scaled, sign-corrected values in A to D.
        /// </summary>
        public int MultiCapture(WaitHandle sigStop)
        {
            uint dwError = Spcm.Drv.spcm_dwSetParam_i32(_hDevice, SPC_REGS0.SPC_M2CMD, (int)SPC_M2CMDS.M2CMD_CARD_START | (int)SPC_M2CMDS.M2CMD_CARD_ENABLETRIGGER);
            if (dwError != 0)
                return OzDCU.ErrorCode.StartAquistionFailed;
            int dwStatus = 0;
            int triggerCount = 0;
            do
            {
                // WaitOne(0) only tests the handle without blocking, so a stop request is seen at
                // the start of each poll, at most about half a second late.
                if (sigStop.WaitOne(0))
                {
                    Spcm.Drv.spcm_dwSetParam_i32(_hDevice, SPC_REGS0.SPC_M2CMD, SPC_M2CMDS.M2CMD_CARD_STOP);
                    LogUtility.Debug("MultiCapture Stop card, received a stop signal...");
                    return OzDCU.ErrorCode.CaptureSignalFailed;
                }

                #region Get Trigger Count
                dwError = Spcm.Drv.spcm_dwGetParam_i32(_hDevice, SPC_REGS0.SPC_TRIG_AVERAGE_COUNT, ref triggerCount);
                LogUtility.Debug(string.Format("MultiCapture triggerCount: {0}, Current dwErrorCode: {1}", triggerCount, dwError.ToString()));
                if (dwError != 0)
                {
                    Spcm.Drv.spcm_dwSetParam_i32(_hDevice, SPC_REGS0.SPC_M2CMD, SPC_M2CMDS.M2CMD_CARD_STOP);
                    return OzDCU.ErrorCode.GetAverageCountFailedInCaptureSignal;
                }
                // Percentage of the requested averages done; for example, 50 triggers with an
                // AccCount of 200 gives 25.
                AcqProgress = (int)((float)triggerCount / (float)AccCount * 100);
                #endregion

                #region Check Card Statu
                dwError = Spcm.Drv.spcm_dwGetParam_i32(_hDevice, SPC_REGS0.SPC_M2STATUS, ref dwStatus);

                if (dwError != 0)
                {
                        LogUtility.Debug(string.Format("MultiCapture Stop card,  Check Card Statu Failed, occur an error ... Card Status is {0}, dwErrorCode is {1}", dwStatus, dwError.ToString()));
                        Spcm.Drv.spcm_dwSetParam_i32(_hDevice, SPC_REGS0.SPC_M2CMD, SPC_M2CMDS.M2CMD_CARD_STOP);
                        return OzDCU.ErrorCode.GetCardStatuFailedInCpatureSingal;
                }
                #endregion
                // The loop body runs at least once, so the status is read before the ready test;
                // the sleep limits polling to two register reads every half second.
                Thread.Sleep(500);
            }
            while ((dwStatus & (int)SPC_REGS0.SPC_M2STATUS_CARD_READY) == 0);

            #region transfer the memory
            // Each sample position holds four 32-bit sums, one per channel, so 16 bytes; for
            // example, a segment of 2048 samples needs 32768 bytes.
            int nBytesPerSample = 4 * 4;
            int maxSize = (int)_segSize * nBytesPerSample;
            // The old pin is released before a new array is allocated and pinned, so only one
            // buffer stays pinned.
            if (_nData == null || _nData.Length != maxSize)
            {
                if (_hBuf.IsAllocated)
                    _hBuf.Free();
                _nData = new byte[maxSize];
                _hBuf = GCHandle.Alloc(_nData, GCHandleType.Pinned);
                _pBuffer = _hBuf.AddrOfPinnedObject();
            }
            Helper.ZeroMe(_a);
            Helper.ZeroMe(_b);
            Helper.ZeroMe(_c);
            Helper.ZeroMe(_d);
            // Defines a card-to-PC transfer of maxSize bytes into the pinned buffer, and the next
            // call starts it and waits for it to finish; OR-ing the two results makes dwError
            // non-zero if either call failed.
            dwError = Spcm.Drv.spcm_dwDefTransfer_i64(_hDevice, SPC_REGS0.SPC_M2CMD_DATA_STARTDMA, SPC_M2CMD_DATA.SPCM_DIR_CARDTOPC, 0, _pBuffer, 0, (UInt64)maxSize);
            dwError |= Spcm.Drv.spcm_dwSetParam_i32(_hDevice, SPC_REGS0.SPC_M2CMD, (int)SPC_M2CMD_DATA.M2CMD_DATA_STARTDMA | (int)SPC_M2CMD_DATA.M2CMD_DATA_WAITDMA);
            if (dwError != 0)
                return OzDCU.ErrorCode.CaptureSignalFailed;

            #endregion

            // Reads start at byte offset 0x100 and step 16 bytes per sample, taking channels 0 to
            // 3 at +0, +4, +8 and +12; dividing by AccCount turns each sum into a mean, so a sum
            // of 409600 over 200 triggers gives 2048.
            for (int i = 0; i < _dataLength; i++)
            {
                _a[i] = (float)BitConverter.ToInt32(_nData, i * nBytesPerSample + 0x100) / (float)AccCount;
                _b[i] = (float)BitConverter.ToInt32(_nData, i * nBytesPerSample + 4 + 0x100) / (float)AccCount;
                _c[i] = (float)BitConverter.ToInt32(_nData, i * nBytesPerSample + 8 + 0x100) / (float)AccCount;
                _d[i] = (float)BitConverter.ToInt32(_nData, i * nBytesPerSample + 12 + 0x100) / (float)AccCount;

            }
            #region Amp Correction
            // Scales each mean by InputRange / _dcLevel and adds InputOffset as a percentage of
            // InputRange, then applies the channel factor. With InputRange 5000, offset 0 and a
            // _dcLevel of 32768, a mean of 8192 becomes 1250; an offset of 10 would add 500.
            for (int i = 0; i < _dataLength; i++)
            {
                _a[i] = _a[i] * CH0Setting.InputRange / _dcLevel + (float)CH0Setting.InputRange * CH0Setting.InputOffset / 100;
                _b[i] = _b[i] * CH1Setting.InputRange / _dcLevel + (float)CH1Setting.InputRange * CH1Setting.InputOffset / 100;
                _c[i] = _c[i] * CH2Setting.InputRange / _dcLevel + (float)CH2Setting.InputRange * CH2Setting.InputOffset / 100;
                _d[i] = _d[i] * CH3Setting.InputRange / _dcLevel + (float)CH3Setting.InputRange * CH3Setting.InputOffset / 100;

                _a[i] *= (float)_adCorFac[0];
                _b[i] *= (float)_adCorFac[1];
                _c[i] *= (float)_adCorFac[2];
                _d[i] *= (float)_adCorFac[3];
            }

            // Channels flagged NegtiveCurrent are sign-inverted last; ChannelSetting sets this
            // flag to true by default.
            for (int i = 0; i < _dataLength; i++)
            {
                if (CH0Setting.NegtiveCurrent)
                    _a[i] *= -1;
                if (CH1Setting.NegtiveCurrent)
                    _b[i] *= -1;
                if (CH2Setting.NegtiveCurrent)
                    _c[i] *= -1;
                if (CH3Setting.NegtiveCurrent)
                    _d[i] *= -1;
            }
            #endregion
            return 0;
        }
        /// <summary>
        /// Sets up standard single recording with the same opening steps as InitCardMultiAVG, but
        /// writes the memory size and post-trigger length directly, with no segments or averaging;
        /// only a failed open gives an error code, and otherwise it returns 0.
        /// </summary>
        public int InitCardSingle()
        {
            #region open card
            _hDevice = Spcm.Drv.spcm_hOpen("/dev/spcm0");

            if (_hDevice == IntPtr.Zero)
                return OzDCU.ErrorCode.InitADCardFailed;
            #endregion

            #region Malloc data buffer
            if (_a == null || _a.Length != _dataLength)
            {
                _a = new float[_dataLength];
                _b = new float[_dataLength];
                _c = new float[_dataLength];
                _d = new float[_dataLength];
            }
            #endregion
            uint dwErrorCode;

            #region check card stopped
            dwErrorCode = Spcm.Drv.spcm_dwSetParam_i32(_hDevice, SPC_REGS0.SPC_M2CMD, SPC_M2CMDS.M2CMD_CARD_RESET);
            #endregion

            #region Set DC Level
            dwErrorCode = Spcm.Drv.spcm_dwGetParam_i32(_hDevice, SPC_REGS0.SPC_DCLEVEL, ref _dcLevel);
            #endregion

            #region set mode
            dwErrorCode = Spcm.Drv.spcm_dwSetParam_i32(_hDevice, SPC_REGS0.SPC_CARDMODE, SPC_CARDMODES.SPC_REC_STD_SINGLE);
            #endregion

            #region Set Channels
            dwErrorCode = Spcm.Drv.spcm_dwSetParam_i32(_hDevice, SPC_REGS0.SPC_CHENABLE, (int)SPC_CH_ENABLES.CHANNEL4);

            dwErrorCode = Spcm.Drv.spcm_dwSetParam_i32(_hDevice, SPC_REGS0.SPC_CLOCKMODE, (int)SPC_CLOCKMODES.SPC_CM_INTPLL);
            #endregion

            #region Sample
            dwErrorCode = Spcm.Drv.spcm_dwSetParam_i32(_hDevice, SPC_REGS0.SPC_SAMPLERATE, SamplingRate);
            dwErrorCode = Spcm.Drv.spcm_dwGetParam_i32(_hDevice, SPC_REGS0.SPC_SAMPLERATE, ref _realSampleRate);
            _realResolution = LightSpeed / _realSampleRate / 2;
            #endregion

            #region Setup Trigger
            SetupTrigger();
            #endregion

            #region Setup Channel 0
            InitCH0();
            #endregion

            #region Setup Channel 1
            InitCH1();
            #endregion

            #region Setup Channel 2
            InitCH2();
            #endregion

            #region Setup Channel 3
            InitCH3();
            #endregion

            #region Setup Memory Size
            // Post-trigger length is _dataLength rounded up to a multiple of PostTrigger_Step, and
            // the memory adds PreTrigger_Min samples to it.
            _postTrigger = _dataLength % SPCMConst.PostTrigger_Step == 0 ? _dataLength : _dataLength - _dataLength % SPCMConst.PostTrigger_Step + SPCMConst.PostTrigger_Step;
            _memSize = _postTrigger + SPCMConst.PreTrigger_Min;
            dwErrorCode = Spcm.Drv.spcm_dwSetParam_i64(_hDevice, SPC_REGS0.SPC_MEMSIZE, _memSize);
            dwErrorCode = Spcm.Drv.spcm_dwSetParam_i64(_hDevice, SPC_REGS0.SPC_POSTTRIGGER, _postTrigger);
            
            #endregion

            return 0;
        }

        /// <summary>
        /// Start, trigger enable and wait-ready are sent in one command, so this call returns only
        /// once recording is finished. The data are then copied by DMA and left as raw signed
        /// 16-bit values, with no averaging or scaling.
        /// </summary>
        public int SingleCapture(WaitHandle sigStop)
        {
            uint dwError = Spcm.Drv.spcm_dwSetParam_i32(_hDevice, SPC_REGS0.SPC_M2CMD, (int)SPC_M2CMDS.M2CMD_CARD_START | (int)SPC_M2CMDS.M2CMD_CARD_ENABLETRIGGER | (int)SPC_M2CMDS.M2CMD_CARD_WAITREADY);
            if (dwError != 0)
                return OzDCU.ErrorCode.StartAquistionFailed;
            #region transfer the memory
            // Four channels of 2-byte samples take 8 bytes per sample position; for example, a
            // memory size of 2048 samples needs 16384 bytes.
            int memSize = (int)_memSize * 4 * 2;
            if (_nData == null || _nData.Length != memSize)
            {
                if (_hBuf.IsAllocated)
                    _hBuf.Free();
                _nData = new byte[memSize];
                _hBuf = GCHandle.Alloc(_nData, GCHandleType.Pinned);
                _pBuffer = _hBuf.AddrOfPinnedObject();
            }
            Helper.ZeroMe(_a);
            Helper.ZeroMe(_b);
            Helper.ZeroMe(_c);
            Helper.ZeroMe(_d);
            dwError = Spcm.Drv.spcm_dwDefTransfer_i64(_hDevice, SPC_REGS0.SPC_M2CMD_DATA_STARTDMA, SPC_M2CMD_DATA.SPCM_DIR_CARDTOPC, 0, _pBuffer, 0, (UInt64)memSize);
            dwError |= Spcm.Drv.spcm_dwSetParam_i32(_hDevice, SPC_REGS0.SPC_M2CMD, (int)SPC_M2CMD_DATA.M2CMD_DATA_STARTDMA | (int)SPC_M2CMD_DATA.M2CMD_DATA_WAITDMA);
            if (dwError != 0)
                return OzDCU.ErrorCode.CaptureSignalFailed;

            #endregion

            // Samples are read from offset 0, with channels 0 to 3 at +0, +2, +4 and +6 inside
            // each 8-byte group.
            for (int i = 0; i < _dataLength; i++)
            {
                _a[i] = BitConverter.ToInt16(_nData, i * 8);
                _b[i] = BitConverter.ToInt16(_nData, i * 8 + 2);
                _c[i] = BitConverter.ToInt16(_nData, i * 8 + 4);
                _d[i] = BitConverter.ToInt16(_nData, i * 8 + 6);

            }
            return 0;
        }
        /// <summary>
        /// Writes the range, offset and termination from CH0Setting, plus two fixed zero settings,
        /// for channel 0; InitCH1 to InitCH3 do the same for their own channels, and each returns
        /// the result code of its last write only.
        /// </summary>
        uint InitCH0()
        {
            uint dwErrorCode = Spcm.Drv.spcm_dwSetParam_i32(_hDevice, SPC_REGS1.SPC_AMP0, CH0Setting.InputRange);

            dwErrorCode = Spcm.Drv.spcm_dwSetParam_i32(_hDevice, SPC_REGS1.SPC_12BIT_ODD0, 0);

            dwErrorCode = Spcm.Drv.spcm_dwSetParam_i32(_hDevice, SPC_REGS1.SPC_OFFS0, CH0Setting.InputOffset);
            dwErrorCode = Spcm.Drv.spcm_dwSetParam_i32(_hDevice, SPC_REGS1.SPC_50OHM0, CH0Setting.InputTermination);
            //Set Double Mode
            dwErrorCode = Spcm.Drv.spcm_dwSetParam_i32(_hDevice, SPC_REGS1.SPC_DOUBLEOUT0, 0);
            return dwErrorCode;
        }
        uint InitCH1()
        {
            uint dwErrorCode = Spcm.Drv.spcm_dwSetParam_i32(_hDevice, SPC_REGS1.SPC_AMP1, CH1Setting.InputRange);

            dwErrorCode = Spcm.Drv.spcm_dwSetParam_i32(_hDevice, SPC_REGS1.SPC_12BIT_ODD1, 0);

            dwErrorCode = Spcm.Drv.spcm_dwSetParam_i32(_hDevice, SPC_REGS1.SPC_OFFS1, CH1Setting.InputOffset);
            dwErrorCode = Spcm.Drv.spcm_dwSetParam_i32(_hDevice, SPC_REGS1.SPC_50OHM1, CH1Setting.InputTermination);
            //Set Double Mode
            dwErrorCode = Spcm.Drv.spcm_dwSetParam_i32(_hDevice, SPC_REGS1.SPC_DOUBLEOUT1, 0);
            return dwErrorCode;
        }
        uint InitCH2()
        {
            uint dwErrorCode = Spcm.Drv.spcm_dwSetParam_i32(_hDevice, SPC_REGS1.SPC_AMP2, CH2Setting.InputRange);

            dwErrorCode = Spcm.Drv.spcm_dwSetParam_i32(_hDevice, SPC_REGS1.SPC_12BIT_ODD2, 0);

            dwErrorCode = Spcm.Drv.spcm_dwSetParam_i32(_hDevice, SPC_REGS1.SPC_OFFS2, CH2Setting.InputOffset);
            dwErrorCode = Spcm.Drv.spcm_dwSetParam_i32(_hDevice, SPC_REGS1.SPC_50OHM2, CH2Setting.InputTermination);
            //Set Double Mode
            dwErrorCode = Spcm.Drv.spcm_dwSetParam_i32(_hDevice, SPC_REGS1.SPC_DOUBLEOUT2, 0);
            return dwErrorCode;
        }
        uint InitCH3()
        {
            uint dwErrorCode = Spcm.Drv.spcm_dwSetParam_i32(_hDevice, SPC_REGS1.SPC_AMP3, CH3Setting.InputRange);

            dwErrorCode = Spcm.Drv.spcm_dwSetParam_i32(_hDevice, SPC_REGS1.SPC_12BIT_ODD3, 0);
            
            dwErrorCode = Spcm.Drv.spcm_dwSetParam_i32(_hDevice, SPC_REGS1.SPC_OFFS3, CH3Setting.InputOffset);
            
            dwErrorCode = Spcm.Drv.spcm_dwSetParam_i32(_hDevice, SPC_REGS1.SPC_50OHM3, CH3Setting.InputTermination);
            //Set Double Mode
            dwErrorCode = Spcm.Drv.spcm_dwSetParam_i32(_hDevice, SPC_REGS1.SPC_DOUBLEOUT3, 0);
            return dwErrorCode;
        }
        /// <summary>
        /// Setup trigger: 1) Use external trigger 0, 2) positive slipe
        /// </summary>
        /// <returns></returns>
        uint SetupTrigger()
        {
            UInt32 dwErrorCode;
            dwErrorCode = Spcm.Drv.spcm_dwSetParam_i32(_hDevice, SPC_REGS0.SPC_TRIG_ORMASK, 2);
            dwErrorCode = Spcm.Drv.spcm_dwSetParam_i32(_hDevice, SPC_REGS0.SPC_TRIG_EXT0_MODE, 1);
            // Only the level comes from TriggerLevel, so a changed TriggerLevel reaches the card
            // only on the next init.
            dwErrorCode = Spcm.Drv.spcm_dwSetParam_i32(_hDevice, SPC_REGS0.SPC_TRIG_CH_LEVEL0, TriggerLevel);
            return dwErrorCode;
        }

        /// <summary>
        /// Sizes one averaging segment and writes AccCount as the number of averages. With
        /// _dataLength 2010 and a step of 32, 2010 % 32 = 26, so _postTrigger = 2010 - 26 + 32 =
        /// 2016; a value that is already a multiple, such as 2016, is kept as it is.
        /// </summary>
        uint SetupMemAVG()
        {
            _postTrigger = _dataLength % SPCMConst.PostTrigger_Step == 0 ? _dataLength : _dataLength - _dataLength % SPCMConst.PostTrigger_Step + SPCMConst.PostTrigger_Step;
            _segSize = _postTrigger + SPCMConst.PreTrigger_Min;
            _memSize = _segSize;
            uint dwErrorCode = Spcm.Drv.spcm_dwSetParam_i64(_hDevice, SPC_REGS1.SPC_SEGMENTSIZE, _segSize); // AVG =  means Segment Number == 1
            dwErrorCode = Spcm.Drv.spcm_dwSetParam_i64(_hDevice, SPC_REGS0.SPC_MEMSIZE, _memSize);

            dwErrorCode = Spcm.Drv.spcm_dwSetParam_i64(_hDevice, SPC_REGS0.SPC_POSTTRIGGER, _postTrigger);
            dwErrorCode = Spcm.Drv.spcm_dwSetParam_i32(_hDevice, SPC_REGS1.SPC_AVERAGES, AccCount); // Accumulation Count
            return dwErrorCode;
        }

        /// <summary>
        /// Enable and Disable do nothing for this card; acquisition runs through Init, Capture and
        /// Release.
        /// </summary>
        public override void Enable()
        {
        }

        public override void Disable()
        {
        }
        #endregion

        /// <summary>
        /// Derives the rate and sample count with truncation to int; for example, a 20 m resolution
        /// gives 3e8 / 20 / 2 = 7,500,000 samples per second and 30000 / 20 = 1500 bins.
        /// </summary>
        void UpdateByResolution()
        {
            _sampleRate = (int)(LightSpeed / _resolution / 2);
            _dataLength = (int)(_maxRange / _resolution);
        }

        public int TriggerLevel { get; set; }        
        public int SamplingRate { get { return _sampleRate; } }

        /// <summary>
        /// A new value only recomputes the rate and sample count; the card keeps its configuration
        /// until Init runs again, and that is also when the output arrays are resized.
        /// </summary>
        public float Resolution 
        {
            get { return _resolution; }
            set {
                if (_resolution != value)
                {
                    _resolution = value;
                    UpdateByResolution();
                }
            }
        }

        /// <summary>
        /// Fixed at 30 km; nothing here changes it.
        /// </summary>
        public float MaxRange { get { return _maxRange; } }

        /// <summary>
        /// Replaced by the values from the settings file when Init runs; InputRange and InputOffset
        /// also feed the amplitude scaling in MultiCapture.
        /// </summary>
        public ChannelSetting CH0Setting { get; set; }
        public ChannelSetting CH1Setting { get; set; }
        public ChannelSetting CH2Setting { get; set; }
        public ChannelSetting CH3Setting { get; set; }

        /// <summary>
        /// Set by MultiCapture while it polls, as a percentage of AccCount.
        /// </summary>
        public int AcqProgress { get; set; }
    }

}
