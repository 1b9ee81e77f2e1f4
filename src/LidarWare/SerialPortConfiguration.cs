/*
 * Plain settable serial port settings, defaulting to COM1, 9600 baud, 8 data bits, no parity and
 * one stop bit.
 */
using System.IO.Ports;

namespace LidarWare.Tools
{
    /// <summary>
    /// 串口配置
    /// </summary>
    public class SerialPortConfiguration
    {
        /// <summary>
        /// The public parameterless constructor and public settable properties meet XmlSerializer's
        /// requirements. An XML file that omits a field therefore keeps these defaults.
        /// </summary>
        public SerialPortConfiguration()
        {
            PortName = "COM1";
            BaudRate = 9600;
            DataBits = 8;
            StopBits = StopBits.One;
            Parity = Parity.None;
            // The 1000 default equals one second if the value is taken as milliseconds, as
            // SerialPort timeouts are.
            ReadTimeout = 1000;
            WriteTimeout = 1000;
        }

        public string PortName { get; set; }
        public int BaudRate { get; set; }
        public int DataBits { get; set; }
        public StopBits StopBits { get; set; }
        public Parity Parity { get; set; }
        public int ReadTimeout { get; set; }
        public int WriteTimeout { get; set; }
    }
}
