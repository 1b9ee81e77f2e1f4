using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

// The devices' settings files and the program's settings are shared: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace VELNONIA.OzDCU.Tests
{
    /// <summary>
    /// A stand-in from stubs/ run as its own process; its output lines are kept.
    /// The program's settings point at this machine, as the .config in stubs/ does.
    /// </summary>
    sealed class StandIn : IDisposable
    {
        readonly Process _process;
        readonly List<string> _lines = new List<string>();

        public const int SqlServerPort = 14330;

        static StandIn()
        {
            ApplicationSettingsBase settings = (ApplicationSettingsBase)typeof(DCU).Assembly.GetType("VELNONIA.OzDCU.Properties.Settings").GetProperty("Default").GetValue(null);
            settings["LaserIPAddress"] = "127.0.0.1";
            settings["VELNONIA_OZConnectionString"] = "Data Source=127.0.0.1," + SqlServerPort + ";Initial Catalog=VELNONIA_OZ;User ID=dcu;Password=dcu";
        }

        public StandIn(string script, string arguments)
        {
            // pooled connections to an earlier SQL Server stand-in are dead
            System.Data.SqlClient.SqlConnection.ClearAllPools();
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            // Walks up from the output directory until a folder holding stubs/ is found. Trimming
            // '/' makes each step go up a level instead of only dropping the slash.
            while (!Directory.Exists(Path.Combine(dir, "stubs")))
                dir = Path.GetDirectoryName(dir.TrimEnd('/'));
            // -u keeps Python's output unbuffered, so the first line arrives as soon as it is
            // printed rather than when the stub exits.
            _process = Process.Start(new ProcessStartInfo("python3", "-u " + Path.Combine(dir, "stubs", script) + " " + arguments)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            });
            // A null line marks the end of the stream.
            _process.OutputDataReceived += (s, e) => { if (e.Data != null) lock (_lines) _lines.Add(e.Data); };
            _process.BeginOutputReadLine();
            if (!PtyDevice.Until(() => Lines.Any()))
            {
                // Kills the stub so a failed start leaves no process running.
                Dispose();
                throw new TimeoutException(script + " did not start");
            }
        }

        /// <summary>
        /// Copied under the lock because lines are added on another thread.
        /// </summary>
        public string[] Lines { get { lock (_lines) return _lines.ToArray(); } }

        public void Dispose()
        {
            _process.Kill();
            _process.WaitForExit();
        }
    }
}
