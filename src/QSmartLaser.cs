/*
 * Drives a laser controller over TCP using ASCII command lines ending in CR LF. Each reply is zero
 * or more data lines, then a line starting with OK or ERROR. Enable starts a worker that connects
 * and keeps polling state, APM state, temperatures, shot counts and energy into the ALaser
 * properties until Disable; after any failure it reconnects 5 s later. TurnOnLaser, TurnOffLaser
 * and DoAPMProcess send command sequences on the same connection. ExcuteCommand serializes every
 * exchange under one lock.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.IO;
using System.Globalization;
using VELNONIA.OzData;
using LidarWare.Tools;

namespace VELNONIA.OzDCU
{
    public class QSmartLaser : ALaser
    {
        #region Fields
        string RESP_ERROR_UNKNOWN = "UNKNOWN";
        string RESP_ERROR_OUTOFRANGE = "OUT OF RANGE";
        string RESP_ERROR_BADPARAM = "BAD PARAM";
        string RESP_ERROR = "ERROR";

        //激光器通讯命令
        byte[] CMD_CGTEMP; //水冷温度
        byte[] CMD_STATE; //激光器当前状态
        byte[] CMD_CAPVSET; //电容量电压设定值
        byte[] CMD_LPW; //激射信号宽度
        byte[] CMD_SSHOT; //系统调Q脉冲计数(系统启动以来调Q脉冲计数)
        byte[] CMD_USHOT; //用户调Q脉冲计数(开机启动以来调Q脉冲计数)
        byte[] CMD_TRIGII; //外部触发二
        byte[] CMD_RUN; //激光器开启RUN
        byte[] CMD_STOP; //激光器停止
        byte[] CMD_QSPAR1_0; //脉冲计数参数1
        byte[] CMD_QSPAR2_1; //脉冲计数参数2
        byte[] CMD_QSPAR3_1; //脉冲计数参数3
        byte[] CMD_QDLY; //调Q Variable .8 us
        byte[] CMD_QDLYO; //调Q .8us后计算 光电二极管测得通过聚光镜的激光脉冲次数
        byte[] CMD_QSW_START; //启动Q开关
        byte[] CMD_QSW_STOP; //停止Q开关
        byte[] CMD_LVMIN; //激射信号最小宽度
        byte[] CMD_LVMAX; //激射信号最大宽度
        byte[] CMD_QSW; //查询Q开关状态
        byte[] CMD_APM0; //APM状态指令
        byte[] CMD_APM2; //APM状态指令
        byte[] CMD_APM10; //APM状态指令
        byte[] CMD_APMW; //读APM状态指令
        byte[] CMD_TEMP4W; //激光晶体温度
        byte[] CMD_PD4W; //计算61次测量结果最小值
        Socket _socket;
        NetworkStream _ns;
        StreamReader _sr;

        /// <summary>
        /// Shared by the polling worker and by callers of TurnOnLaser, TurnOffLaser and
        /// DoAPMProcess, so one request and its reply lines are never interleaved with another's on
        /// the stream.
        /// </summary>
        object _excuteLock = new object(); 
        string _address = "169.254.0.1";
        int _port = 10001;
        int _state = -1;
        int _apmState = 0;

        /// <summary>
        /// Starts at DateTime.MinValue, so the first command is sent without delay.
        /// </summary>
        DateTime _dtLastExe; //上次执行命令的时间
        ManualResetEvent _sigStop = new ManualResetEvent(false);
        bool _isAPMRunning = false;
        #endregion


        #region Constructors
        public QSmartLaser()
            : base()
        {
            CMD_CGTEMP = Encoding.ASCII.GetBytes("CGTEMP\r\n");
            CMD_STATE  = Encoding.ASCII.GetBytes("STATE\r\n");
            CMD_CAPVSET  = Encoding.ASCII.GetBytes("CAPVSET\r\n");
            CMD_LPW  = Encoding.ASCII.GetBytes("LPW\r\n");
            CMD_SSHOT  = Encoding.ASCII.GetBytes("SSHOT\r\n");
            CMD_USHOT  = Encoding.ASCII.GetBytes("USHOT\r\n");
            CMD_TRIGII  = Encoding.ASCII.GetBytes("TRIG II\r\n");
            CMD_RUN  = Encoding.ASCII.GetBytes("RUN\r\n");
            CMD_STOP  = Encoding.ASCII.GetBytes("STOP\r\n");
            CMD_QSPAR1_0  = Encoding.ASCII.GetBytes("QSPAR1 0\r\n");
            CMD_QSPAR2_1  = Encoding.ASCII.GetBytes("QSPAR2 1\r\n");
            CMD_QSPAR3_1  = Encoding.ASCII.GetBytes("QSPAR3 1\r\n");
            CMD_QDLY  = Encoding.ASCII.GetBytes("QDLY\r\n");
            CMD_QDLYO  = Encoding.ASCII.GetBytes("QDLYO\r\n");
            CMD_QSW_START  = Encoding.ASCII.GetBytes("QSW 1\r\n");
            CMD_QSW_STOP  = Encoding.ASCII.GetBytes("QSW 0\r\n");
            CMD_LVMIN  = Encoding.ASCII.GetBytes("LVMIN\r\n");
            CMD_LVMAX = Encoding.ASCII.GetBytes("LVMAX\r\n");
            CMD_QSW = Encoding.ASCII.GetBytes("QSW\r\n");
            CMD_APM0 = Encoding.ASCII.GetBytes("APM 0\r\n");
            CMD_APM2 = Encoding.ASCII.GetBytes("APM 2\r\n");
            CMD_APM10 = Encoding.ASCII.GetBytes("APM 10\r\n");
            CMD_APMW = Encoding.ASCII.GetBytes("APMW\r\n");
            CMD_TEMP4W = Encoding.ASCII.GetBytes("TEMP4W\r\n");
            CMD_PD4W = Encoding.ASCII.GetBytes("PD4W\r\n");

            Name = "激光器";
            ID = DCUItemIDs.Laser;
            Type = LaserType._10CH;
            MaxShotCount = 100000000;
            LaserFreq = 10;
            // Both are in milliseconds and are copied to the socket in Connect, so a change takes
            // effect at the next reconnect.
            SendTimeout = 2000;
            ReceiveTimeout = 2000;
        }
        #endregion

        #region Properties
        public string IPAddress
        {
            get { return _address; }
            set 
            {
                if (_address != value)
                {
                    _address = value;
                }
            }
        }
        public int Port
        {
            get { return _port; }
            set 
            {
                if (_port != value)
                {
                    _port = value;
                }
            }
        }

        public int ReceiveTimeout { get; set; }
        public int SendTimeout { get; set; }
        #endregion




        #region Methods
        public override void Enable()
        {
            // Reset first so a stop left from the previous Disable does not end the new worker at
            // once. IsRunning is set before Start so WaitForDisabled cannot return before the
            // thread runs.
            _sigStop.Reset();
            Thread thread = new Thread(WorkingProcess);
            IsRunning = true;
            thread.Start();
        }
        public override void Disable()
        {
            // Only signals the worker. It finishes its current polling round, disconnects, sets
            // Stoped and clears IsRunning; use WaitForDisabled to block until then.
            if (IsRunning)
                _sigStop.Set();
        }

        void WorkingProcess(object param)
        {
            while (true)
            {
                try
                {
                    Statu = ItemStatu.Connecting;
                    //建立连接
                    Connect();
                    // WaitOne(0) tests the stop signal without blocking, so rounds run back to
                    // back, paced only by the spacing in ExcuteCommand.
                    while (!_sigStop.WaitOne(0))
                    {
                        //更新状态
                        UpdateState();
                        UpdateAPMState();
                        UpdateCGTemp();
                        UpdateTEMP4W();
                        UpdateSystemShotCount();
                        UpdateUserShotCount();
                        UpdatePD4W();
                        Statu = ItemStatu.Running;
                    }
                }
                catch (Exception e)
                {
                    // Any exception, including a failed connect or a read that exceeds
                    // ReceiveTimeout, ends this connection. It is logged, Statu becomes Error, and
                    // the finally block closes the socket.
                    Trace.WriteLine(e);
                    Statu = ItemStatu.Error;
                }
                finally
                {
                    Disconnect();
                }
                //如果收到退出信号，就退出循环
                if (_sigStop.WaitOne(0))
                    break;

                // This sleep is not woken by the stop signal. A Disable raised during it is seen
                // after the next Connect attempt, whether that attempt succeeds or throws.
                Thread.Sleep(5000);
            }
            Statu = ItemStatu.Stoped;
            IsRunning = false;
        }

        void Connect()
        {
            // Releases any socket from an earlier attempt before a new one replaces it.
            Disconnect();
            _socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            _socket.ReceiveTimeout = ReceiveTimeout;
            _socket.SendTimeout = SendTimeout;
            _socket.Blocking = true;
            System.Net.IPAddress ipAddress;
            // A numeric address connects directly; any other string goes to the overload that
            // resolves a host name.
            if (System.Net.IPAddress.TryParse(IPAddress, out ipAddress))
            {
                _socket.Connect(ipAddress, Port);
            }
            else
                _socket.Connect(IPAddress, Port);
            _ns = new NetworkStream(_socket);
            // Replies are read line by line through this reader, while commands are written
            // straight to the socket.
            _sr = new StreamReader(_ns);
        }
        public void Disconnect()
        {
            try
            {
                // Errors from disposal are swallowed so the worker's finally block cannot throw.
                if (_socket != null)
                {
                    if (_sr != null)
                        _sr.Dispose();
                    if (_ns != null)
                        _ns.Dispose();
                    if (_socket != null)
                    {
                        _socket.Close();
                        _socket.Dispose();
                        _socket = null;
                    }
                }
            }
            catch { }
        }

        public override void CheckLaserReady()
        {
        }

        /// <summary>
        /// 从返回消息中解析单浮点参数
        /// 返回：NAN 表示错误
        /// </summary>
        /// <param name="resp"></param>
        /// <returns></returns>
        float GetSingleFromRespond(string resp)
        {
            float value = float.NaN;
            // Takes the text between the first and second '='. For a reply "X=23.5" the result is
            // 23.5. A reply with no '=' keeps NaN, but text that does not parse gives 0, because
            // TryParse writes 0 on failure.
            string[] items = resp.Split('=');
            if (items.Length > 1)
            {
                float.TryParse(items[1].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out value);
            }
            return value;
        }
        /// <summary>
        /// 从返回消息中解析整数
        /// 返回 0 表示错误
        /// </summary>
        /// <param name="resp"></param>
        /// <returns></returns>
        int GetIntFromRespond(string resp)
        {
            int value = 0;
            string[] items = resp.Split('=');
            if (items.Length > 1)
            {
                // Uses the current culture; "X = 7" gives 7, and unparsable text leaves 0.
                int.TryParse(items[1].Trim(), out value);
            }
            return value;
        }

        void UpdateCGTemp()
        {
            string retStr = null;
            if (ExcuteCommand(CMD_CGTEMP, out retStr))
            {
                float temp = GetSingleFromRespond(retStr);
                // Keeps the previous temperature when the reply carried no '='.
                if (!float.IsNaN(temp))
                    WaterTemperature = temp;
            }
        }
        void UpdateTEMP4W()
        {
            string retStr = null;
            if (ExcuteCommand(CMD_TEMP4W, out retStr))
            {
                float temp = GetSingleFromRespond(retStr);
                if (!float.IsNaN(temp))
                    CrystalTemperature = temp;
            }
        }
        void UpdateState()
        {
            string retStr = null;
            if (ExcuteCommand(CMD_STATE, out retStr))
            {
                LaserState = GetIntFromRespond(retStr);
            }
        }
        void UpdateSystemShotCount()
        {
            string retStr = null;
            if (ExcuteCommand(CMD_SSHOT, out retStr))
            {
                TotalShotCount = (ulong)GetIntFromRespond(retStr);
            }
        }
        void UpdateUserShotCount()
        {
            string retStr = null;
            if (ExcuteCommand(CMD_USHOT, out retStr))
            {
                UserShotCount = (ulong)GetIntFromRespond(retStr);
            }
        }
        void UpdatePD4W()
        {
            string retStr = null;
            if (ExcuteCommand(CMD_PD4W, out retStr))
            {
                MeasuredEnergy = GetIntFromRespond(retStr);
            }
        }
        int CheckQSW()
        {
            // -1 marks a failed command, apart from any value parsed from a reply.
            int z = -1;
            string retStr = null;
            if (ExcuteCommand(CMD_QSW, out retStr))
            {
                z = GetIntFromRespond(retStr);
            }
            return z;
        }


        bool ExcuteCommand(byte[] cmd, out string s)
        {
            bool result = false;
            string reply;

            lock (_excuteLock)
            {
                s = null;
                //下发太频繁会导致测试采样能量预警（预警厂家不知道为什么），必须间隔100ms以上，所以参数更改要注意验证相关功能是否正常
                if ((DateTime.Now - _dtLastExe).TotalMilliseconds < 100)
                    Thread.Sleep(100);
                _dtLastExe = DateTime.Now;

                _socket.Send(cmd);
                while (true)
                {
                    // Reads until an OK or ERROR line. Each earlier line overwrites s, so only the
                    // last data line is returned. A read blocked longer than ReceiveTimeout throws
                    // to the caller.
                    reply = _sr.ReadLine();
                    if (reply.StartsWith("ERROR"))
                    {
                        result = false;
                        break;
                    }
                    else if (reply.StartsWith("OK"))
                    {
                        result = true;
                        break;
                    }
                    else //返回数据
                    {
                        s = reply;
                    }
                }
            }
            return result;
        }
        public override int TurnOffLaser(WaitHandle[] stopSignals = null)
        {
            string retStr = null;
            // At states 0 to 2 nothing is sent and 0 is returned.
            if (LaserState > 2) //激光器开机才需要执行
            {
                if (CheckQSW() == 1) //仅Saclib序列这里会返回1，需要QSW关闭
                {
                    if (!ExcuteCommand(CMD_QSW_STOP, out retStr))
                        return 508;
                    // Waits 10 s after stopping the Q-switch before sending STOP. The lock is not
                    // held during the wait, so polling continues. Returns 508 if QSW 0 fails and
                    // 506 if STOP fails.
                    Thread.Sleep(10 * 1000);
                }

                if (!ExcuteCommand(CMD_STOP, out retStr))
                    return 506;
            }
            return 0;
        }


        public override int TurnOnLaser(WaitHandle[] stopSignals = null)
        {
            string retStr = null;
            //打开激光器的执行序列，不要进行状态检查，由上层应用进行检查
            if (!ExcuteCommand(CMD_TRIGII, out retStr))
                return 501;
            // Each step must succeed before the next. The first failure returns its code, 501 for
            // TRIG II up to 505 for RUN, and leaves the earlier settings applied.
            if (!ExcuteCommand(CMD_QSPAR1_0, out retStr))
                return 502;
            if (!ExcuteCommand(CMD_QSPAR2_1, out retStr))
                return 503;
            if (!ExcuteCommand(CMD_QSPAR3_1, out retStr))
                return 504;
            if (!ExcuteCommand(CMD_RUN, out retStr))
                return 505;

            // Blocks the caller 10 s between RUN and QSW 1 without holding the lock; 507 means QSW
            // 1 failed.
            Thread.Sleep(10 * 1000);
            if (!ExcuteCommand(CMD_QSW_START, out retStr))
                return 507;

            return 0;
        }


        /// <summary>
        /// 执行APM
        /// </summary>
        /// <returns></returns>
        public int DoAPMProcess()
        {
            //检查状态
            if (LaserState != 7) //激光器准备完毕状态
                return 510;
            //有APM正在进行，或激光器复位还没完成，不能执行
            if (_isAPMRunning || APMState != 0) 
                return 509;
            // Set on the calling thread before the worker starts, so a second call returns 509
            // immediately.
            _isAPMRunning = true;
            //开启一个线程进行APM监测
            Thread thread = new Thread((param) =>
                {
                    try
                    {
                        //执行APM查询
                        if (ExcuteAPMCmd(CMD_APM2))
                        {
                            Thread.Sleep(1000);
                            //等待APM状态进入10
                            while (APMState == 1 || APMState == 2)
                            {
                                Thread.Sleep(1000);
                            }
                            // Any other final value ends the thread without sending APM 10.
                            if (APMState == 10)
                            {
                                //重置激光器APM状态，这样激光器可以进行APM调节
                                ExcuteAPMCmd(CMD_APM10);
                                // Waiting for 0 lets the next DoAPMProcess pass its APMState
                                // check.
                                while (APMState != 0)
                                    Thread.Sleep(1000);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        Trace.WriteLine(e);
                    }
                    finally
                    {
                        // Cleared in finally so an exception does not block later APM runs.
                        _isAPMRunning = false;
                    }
                });
            thread.Start();
            // 0 means the monitoring thread started, not that APM has finished.
            return 0;
        }

        bool ExcuteAPMCmd(byte[] apmCMD)
        {
            string retStr = null;
            return ExcuteCommand(apmCMD, out retStr);
        }
        void UpdateAPMState()
        {
            string retStr = null;
            if (ExcuteCommand(CMD_APMW, out retStr))
            {
                // Refreshed once per polling round; DoAPMProcess reads it while waiting.
                APMState = GetIntFromRespond(retStr);
            }
        }
        #endregion
    }
}
