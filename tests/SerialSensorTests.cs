/*
 * Drives each serial sensor item through a PtyDevice. Each test writes the item's settings file
 * pointing at the pseudo-terminal, enables the item and checks the exact request bytes. It then
 * sends a reply and waits for the parsed value. The Modbus sensors' frames are built with WithCRC;
 * the meter, the energy monitor and the weather station use their own framings.
 */
using System;
using System.Linq;
using LidarWare.Tools;
using Xunit;

namespace VELNONIA.OzDCU.Tests
{
    public class SerialSensorTests
    {
        /// <summary>
        /// Appends the Modbus CRC-16 to a frame: start value 0xFFFF, reflected polynomial 0xA001,
        /// low byte first.
        /// </summary>
        static byte[] WithCRC(params byte[] frame)
        {
            byte[] data = new byte[frame.Length + 2];
            frame.CopyTo(data, 0);
            ushort crc = 0xFFFF;
            foreach (byte b in frame)
            {
                crc ^= b;
                for (int i = 0; i < 8; i++)
                    crc = (crc & 1) != 0 ? (ushort)((crc >> 1) ^ 0xA001) : (ushort)(crc >> 1);
            }
            data[frame.Length] = (byte)crc;
            data[frame.Length + 1] = (byte)(crc >> 8);
            return data;
        }

        [Fact]
        public void GasPressureSensor_reads_register_0_in_thousandths()
        {
            using (PtyDevice device = new PtyDevice())
            {
                // ID 7 must appear as the first byte of the request.
                ModBusBasicSetting setting = new ModBusBasicSetting() { ID = 7 };
                setting.SerialPortConfiguration.PortName = device.PortName;
                PtyDevice.WriteSettings("GasPressureSensor.settings", setting);
                GasPressureSensor sensor = new DCU().GasPressureSensor;
                sensor.Enable();
                try
                {
                    // The gas sensor asks for 14 registers (0x0E) starting at register 0.
                    Assert.Equal(WithCRC(7, 0x03, 0x00, 0x00, 0x00, 0x0E), device.Receive(8));
                    // 3 header bytes plus 28 data bytes make 31 bytes before the CRC; only
                    // register 0 is non-zero.
                    byte[] reply = new byte[31];
                    reply[0] = 7; reply[1] = 0x03; reply[2] = 28;
                    reply[3] = 0x30; reply[4] = 0x39; // 12345
                    device.Send(WithCRC(reply));
                    // 0x3039 = 12345, divided by 1000 gives 12.345.
                    Assert.True(PtyDevice.Until(() => sensor.Pressure == 12.345f));
                    Assert.Equal(ItemStatu.RUNNING, sensor.Statu);
                }
                finally
                {
                    sensor.Disable();
                }
            }
        }

        [Fact]
        public void THSensor_reads_humidity_and_signed_temperature_in_tenths()
        {
            using (PtyDevice device = new PtyDevice())
            {
                ModBusBasicSetting setting = new ModBusBasicSetting();
                setting.SerialPortConfiguration.PortName = device.PortName;
                PtyDevice.WriteSettings("THSensor.settings", setting);
                THSensor sensor = new DCU().THSensor;
                sensor.Enable();
                try
                {
                    // The default settings give slave ID 1 and a two-register read.
                    Assert.Equal(WithCRC(1, 0x03, 0x00, 0x00, 0x00, 0x02), device.Receive(8));
                    // Byte count 4, then 0x01C2 = 450 gives 45.0 %RH, and 0xFF83 read as a signed
                    // short gives -125, so -12.5 °C.
                    device.Send(WithCRC(1, 0x03, 4, 0x01, 0xC2, 0xFF, 0x83)); // 450, -125
                    Assert.True(PtyDevice.Until(() => sensor.Temperature == -12.5f));
                    Assert.Equal(45.0f, sensor.Humidity);
                }
                finally
                {
                    sensor.Disable();
                }
            }
        }

        [Fact]
        public void ConsumptionMonitor_addresses_the_meter_and_reads_its_energy()
        {
            using (PtyDevice device = new PtyDevice())
            {
                ComsuptionMonitorSetting setting = ComsuptionMonitorSetting.GetDefault();
                setting.COMM.PortName = device.PortName;
                setting.DeviceNubmer = "123456789012";
                PtyDevice.WriteSettings("ConsumptionMonitor.settings", setting);
                DCU dcu = new DCU();
                dcu.ConsumptionMonitor.Enable();
                try
                {
                    byte[] request = device.Receive(20);
                    // Expected request: four 0xFE, 0x68, the device number as BCD pairs in reverse
                    // order (12 90 78 56 34 12), 0x68, control 0x11, length 4, then four data
                    // bytes each raised by 0x33.
                    byte[] frame = { 0xFE, 0xFE, 0xFE, 0xFE, 0x68, 0x12, 0x90, 0x78, 0x56, 0x34, 0x12, 0x68, 0x11, 0x04, 0x33, 0x33, 0x34, 0x33 };
                    Assert.Equal(frame, request.Take(18));
                    // The checksum byte is the sum of every byte from the first 0x68 up to the
                    // data, cut to 8 bits; 0x16 closes the frame.
                    Assert.Equal((byte)frame.Skip(4).Sum(b => b), request[18]);
                    Assert.Equal(0x16, request[19]);

                    // 163.01 kWh: BCD low byte first, each plus 0x33
                    byte[] reply = frame.Concat(new byte[] { 0x34, 0x96, 0x34, 0x33, 0x00, 0x16 }).ToArray();
                    // The reply reuses the request with control 0x91 and length 8, the 4
                    // identifier bytes plus 4 energy bytes. 34 96 34 33 minus 0x33 gives 01 63 01
                    // 00, which is 0.01 + 63 + 100 = 163.01.
                    reply[12] = 0x91; reply[13] = 0x08;
                    device.Send(reply);
                    Assert.True(PtyDevice.Until(() => dcu.PowerComsumption == 163.01f));

                    // 12345.67 kWh: the fourth byte holds the ten thousands
                    Assert.Equal(request, device.Receive(20));
                    // 9A 78 56 34 minus 0x33 gives 67 45 23 01, which is 0.67 + 45 + 2300 + 10000
                    // = 12345.67.
                    reply[18] = 0x9A; reply[19] = 0x78; reply[20] = 0x56; reply[21] = 0x34;
                    device.Send(reply);
                    Assert.True(PtyDevice.Until(() => dcu.PowerComsumption == 12345.67f));
                }
                finally
                {
                    dcu.ConsumptionMonitor.Disable();
                }
            }
        }

        [Fact]
        public void LaserEngeryMonitor_requests_energy_and_scales_the_count()
        {
            using (PtyDevice device = new PtyDevice())
            {
                LEMSetting setting = LEMSetting.GetDefault();
                setting.COMConfig.PortName = device.PortName;
                // The energy is A * count + B: 0.5 * 258 + 2 = 131.
                setting.A = 0.5f;
                setting.B = 2;
                PtyDevice.WriteSettings("LEM.settings", setting);
                LaserEngeryMonitor monitor = new LaserEngeryMonitor();
                monitor.Enable();
                try
                {
                    Assert.Equal(new byte[] { 0x7F, 0x03 }, device.Receive(2));
                    // The reply repeats 7F 03, gives a byte count of 2, then 0x0102 = 258, high
                    // byte first.
                    device.Send(new byte[] { 0x7F, 0x03, 0x02, 0x01, 0x02 }); // 258
                    Assert.True(PtyDevice.Until(() => monitor.Energy == 131f));
                    // A new request after the reply shows that polling goes on.
                    Assert.Equal(new byte[] { 0x7F, 0x03 }, device.Receive(2));
                }
                finally
                {
                    monitor.Disable();
                }
            }
        }

        static AIRMAR200WX StartWeatherStation(PtyDevice device)
        {
            // This settings file holds just the serial port configuration.
            PtyDevice.WriteSettings("WS5.settings", new SerialPortConfiguration() { PortName = device.PortName });
            AIRMAR200WX sensor = new DCU().WeatherSensor;
            sensor.Enable();
            // Waiting for Idle makes sure the port is open before any sentence is sent.
            Assert.True(PtyDevice.Until(() => sensor.Statu == ItemStatu.Idle));
            return sensor;
        }

        [Fact]
        public void AIRMAR200WX_parses_MDA_and_an_empty_field_gives_NaN()
        {
            using (PtyDevice device = new PtyDevice())
            {
                AIRMAR200WX sensor = StartWeatherStation(device);
                try
                {
                    // MDA fields: pressure 29.92 inHg times 33.86388 gives hPa, then air
                    // temperature 21.5, humidity 45.0 and true wind direction 180.0. The speed is
                    // taken from the 10.0 knot field times 0.51444, giving 5.1444 m/s, and not
                    // from the 5.1 field.
                    device.Send("$WIMDA,29.92,I,1.013,B,21.5,C,,C,45.0,,10.0,C,180.0,T,178.0,M,10.0,N,5.1,M*3A\r\n");
                    Assert.True(PtyDevice.Until(() => sensor.WindSpeed != 0));
                    Assert.Equal(29.92f * 33.86388f, sensor.Pressure);
                    Assert.Equal(21.5f, sensor.Temperature);
                    Assert.Equal(45.0f, sensor.Humidity);
                    Assert.Equal(180.0f, sensor.WindDirection);
                    Assert.Equal(5.1444, sensor.WindSpeed, 3);

                    // The same sentence with the air temperature field left empty.
                    device.Send("$WIMDA,29.92,I,1.013,B,,C,,C,45.0,,10.0,C,180.0,T,178.0,M,10.0,N,5.1,M*3A\r\n");
                    Assert.True(PtyDevice.Until(() => float.IsNaN(sensor.Temperature)));
                }
                finally
                {
                    sensor.Disable();
                }
            }
        }

        [Fact]
        public void AIRMAR200WX_takes_location_from_GGA_and_from_RMC_only_without_a_GGA_fix()
        {
            using (PtyDevice device = new PtyDevice())
            {
                AIRMAR200WX sensor = StartWeatherStation(device);
                try
                {
                    // GGA positions are ddmm.mm: 3130.00 N gives 31.5 and 12015.00 E gives 120.25,
                    // with quality 1 and altitude 35.5. The RMC that follows is ignored while the
                    // GGA position holds.
                    device.Send("$GPGGA,120000.00,3130.00,N,12015.00,E,1,08,1.0,35.5,M,,M,,*00\r\n");
                    device.Send("$GPRMC,120001.00,A,4000.00,S,01000.00,W,0.0,0.0,111226,,,A*00\r\n");
                    device.Send("$WIMDA,30.00,I,1.016,B,20.0,C,,C,50.0,,10.0,C,90.0,T,88.0,M,2.0,N,1.0,M*00\r\n");
                    // The MDA is sent last, so once its temperature appears both earlier sentences
                    // have been handled.
                    Assert.True(PtyDevice.Until(() => sensor.Temperature == 20.0f));
                    Assert.Equal(120.25f, sensor.Location.Longitude);
                    Assert.Equal(31.5f, sensor.Location.Latitude);
                    Assert.Equal(35.5f, sensor.Location.Altitude);

                    // Quality 0 in this GGA lets the next RMC set the location: S and W make -40
                    // and -10, and the altitude becomes 0 since RMC has none.
                    device.Send("$GPGGA,120002.00,3130.00,N,12015.00,E,0,00,,,M,,M,,*00\r\n");
                    device.Send("$GPRMC,120003.00,A,4000.00,S,01000.00,W,0.0,0.0,111226,,,A*00\r\n");
                    Assert.True(PtyDevice.Until(() => sensor.Location.Latitude == -40.0f));
                    Assert.Equal(-10.0f, sensor.Location.Longitude);
                    Assert.Equal(0f, sensor.Location.Altitude);
                }
                finally
                {
                    sensor.Disable();
                }
            }
        }
    }
}
