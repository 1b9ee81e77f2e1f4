/*
 * Checks RunningParamTracer's saving of a row. The first test sets distinct readings on a DCU,
 * lets the tracer save one row and checks each column as logged by sqlserver.py. The second runs
 * the built program as a separate process against a TCP listener that never answers, presses Enter
 * while a save is pending, and expects a clean exit.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Xunit;

namespace VELNONIA.OzDCU.Tests
{
    public class RunningParamTracerTests
    {
        [Fact]
        public void Run_delivers_the_readings_as_a_row_with_NaN_as_0()
        {
            using (StandIn sqlServer = new StandIn("sqlserver.py", "--port " + StandIn.SqlServerPort))
            {
                DCU dcu = new DCU();
                // Each reading has a distinct value, so every column can be matched to its source.
                dcu.Laser.WaterTemperature = 21.5f;
                dcu.Laser.CrystalTemperature = 33.25f;
                dcu.Laser.MeasuredEnergy = 512;
                dcu.THSensor.Humidity = 45f;
                dcu.THSensor.Temperature = -12.5f;
                dcu.WeatherSensor.Pressure = 1013.25f;
                dcu.WeatherSensor.Humidity = 60.5f;
                // NaN checks that a missing reading is stored as 0.
                dcu.WeatherSensor.Temperature = float.NaN;
                dcu.WeatherSensor.WindDirection = 180f;
                dcu.WeatherSensor.WindSpeed = 2.5f;
                dcu.GasPressureSensor.Pressure = 12.125f;
                dcu.ConsumptionMonitor.P = 163.5f;

                RunningParamTracer tracer = new RunningParamTracer(dcu);
                tracer.Run();
                Assert.True(PtyDevice.Until(() => sqlServer.Lines.Any(l => l.StartsWith("tbl_running_param: "))));
                // Stopped as soon as one row has been logged.
                tracer.Stop();

                string row = sqlServer.Lines.First(l => l.StartsWith("tbl_running_param: ")).Substring("tbl_running_param: ".Length);
                // The logged row is "column = value, ..."; each part is split only at its first "
                // = ".
                var values = row.Split(new[] { ", " }, System.StringSplitOptions.None).Select(p => p.Split(new[] { " = " }, 2, System.StringSplitOptions.None)).ToDictionary(p => p[0], p => p[1]);
                Assert.Equal("21.5", values["cooler_temperature"]);
                Assert.Equal("33.25", values["crystal_temperature"]);
                // The integer energy appears as "512.0": every value is logged with at least one
                // decimal.
                Assert.Equal("512.0", values["laser_energy"]);
                Assert.Equal("45.0", values["dev_humidity"]);
                Assert.Equal("-12.5", values["dev_temperature"]);
                Assert.Equal("1013.25", values["env_baro"]);
                Assert.Equal("60.5", values["env_humidity"]);
                Assert.Equal("0.0", values["env_temperature"]);
                Assert.Equal("180.0", values["env_wind_direction"]);
                Assert.Equal("2.5", values["env_wind_speed"]);
                Assert.Equal("12.125", values["gas_pressure"]);
                Assert.Equal("163.5", values["dev_Consumption"]);
                // Only today's date is compared, as the time part varies.
                Assert.StartsWith(System.DateTime.Now.ToString("yyyy-MM-dd"), values["acquiredAt"]);
            }
        }

        [Fact]
        public void Enter_while_a_row_is_being_saved_stops_the_program()
        {
            // the program's settings point at this machine, its SQL Server at the listener below
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            // The template config is read from the stubs folder, four levels above the output
            // directory.
            string config = File.ReadAllText(Path.Combine(dir, "..", "..", "..", "..", "stubs", "settings", "VELNONIA.OzDCU.exe.config"));
            // Only the port of the loopback address changes, so the program connects to the
            // listener below.
            File.WriteAllText(Path.Combine(dir, "VELNONIA.OzDCU.exe.config"), config.Replace("127.0.0.1,1433;", "127.0.0.1," + StandIn.SqlServerPort + ";"));
            // The listener accepts connections but never replies, so a save blocks while this
            // connection stays open.
            TcpListener sqlServer = new TcpListener(IPAddress.Loopback, StandIn.SqlServerPort);
            sqlServer.Start();
            Process program = Process.Start(new ProcessStartInfo("mono", Path.Combine(dir, "VELNONIA.OzDCU.exe"))
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                WorkingDirectory = dir
            });
            List<string> lines = new List<string>();
            program.OutputDataReceived += (s, e) => { if (e.Data != null) lock (lines) lines.Add(e.Data); };
            program.BeginOutputReadLine();
            try
            {
                // An accepted connection means the tracer has begun a save.
                using (TcpClient connection = sqlServer.AcceptTcpClient())
                {
                    // Enter is sent while that save is blocked.
                    program.StandardInput.WriteLine();
                    // the tracer has stopped once the items stop; then the save fails
                    Assert.True(PtyDevice.Until(() => { lock (lines) return lines.Any(l => l.EndsWith(": IsRunning = False")); }));
                }
                // The program must exit within 30 s with code 0 even though a save was cut off.
                Assert.True(program.WaitForExit(30000));
                Assert.Equal(0, program.ExitCode);
            }
            finally
            {
                // Kill a program still running so that it does not outlive the test.
                if (!program.HasExited)
                    program.Kill();
                sqlServer.Stop();
            }
        }
    }
}
