/*
 * Runs the program's entry point in-process and checks its console output. Console input is
 * replaced so that Enter arrives only after the tracer has delivered a row to the sqlserver.py
 * process. The test then expects each item's IsRunning change in both directions.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace VELNONIA.OzDCU.Tests
{
    public class ProgramTests
    {
        /// <summary>The console's Enter, pressed once the SQL Server stand-in has a row.</summary>
        class EnterAfterARow : StringReader
        {
            readonly StandIn _sqlServer;

            public EnterAfterARow(StandIn sqlServer) : base("")
            {
                _sqlServer = sqlServer;
            }

            public override string ReadLine()
            {
                // ReadLine blocks until the server script logs a running-parameter row, which
                // keeps Main running until the tracer has saved one.
                PtyDevice.Until(() => _sqlServer.Lines.Any(l => l.StartsWith("tbl_running_param: ")));
                return "";
            }
        }

        [Fact]
        public void Main_enables_every_item_runs_the_tracer_and_stops_on_Enter()
        {
            TextWriter console = Console.Out;
            StringWriter output = new StringWriter();
            using (StandIn sqlServer = new StandIn("sqlserver.py", "--port " + StandIn.SqlServerPort))
            {
                Console.SetIn(new EnterAfterARow(sqlServer));
                // Several item threads write to the console, so the writer is wrapped to serialize
                // them.
                Console.SetOut(TextWriter.Synchronized(output));
                try
                {
                    // The entry point is called with an empty argument array, on this thread, and
                    // returns after the Enter above.
                    typeof(DCU).Assembly.EntryPoint.Invoke(null, new object[] { new string[0] });
                }
                finally
                {
                    Console.SetOut(console);
                }
                Assert.Contains(sqlServer.Lines, l => l.StartsWith("tbl_running_param: "));
            }

            // Lines are split on '\n' and the '\r' is trimmed, so either newline style matches the
            // exact strings below.
            string[] lines = output.ToString().Split('\n').Select(l => l.TrimEnd('\r')).ToArray();
            foreach (string name in new[] { "激光器", "气象传感器", "拉曼管压力传感器", "温湿度传感器", "ConsumptionMonitor", "LaserEngeryMonitor" })
            {
                Assert.Contains(name + ": IsRunning = True", lines);
                Assert.Contains(name + ": IsRunning = False", lines);
            }
            Assert.Contains("左侧屏幕: Statu = Loading", lines);
        }
    }
}
