/*
 * Plays the device side of a serial port through a libc pseudo-terminal. The program opens the
 * slave by its PortName, and the test reads and writes the master. A background thread copies
 * everything the program writes into _received and pulses waiters under the same lock. Receive
 * consumes bytes through the _consumed cursor, WaitFor searches without consuming, and Send writes
 * to the master. Dispose stops the reader before closing both descriptors.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using LidarWare.Tools;

namespace VELNONIA.OzDCU.Tests
{
    /// <summary>
    /// The device side of a serial port: a pseudo-terminal whose slave the program opens.
    /// </summary>
    sealed class PtyDevice : IDisposable
    {
        [DllImport("libc")] static extern int openpty(out int master, out int slave, IntPtr name, IntPtr termp, IntPtr winp);
        [DllImport("libc")] static extern IntPtr ttyname(int fd);
        [DllImport("libc")] static extern int tcgetattr(int fd, byte[] termios);
        /// <summary>
        /// Raw mode makes the slave pass bytes unchanged, with no echo, line editing or newline
        /// translation, which binary frames need.
        /// </summary>
        [DllImport("libc")] static extern void cfmakeraw(byte[] termios);
        [DllImport("libc")] static extern int tcsetattr(int fd, int action, byte[] termios);
        [DllImport("libc")] static extern IntPtr read(int fd, byte[] buf, IntPtr count);
        [DllImport("libc")] static extern IntPtr write(int fd, byte[] buf, IntPtr count);
        [DllImport("libc")] static extern int close(int fd);
        [DllImport("libc")] static extern int poll(ref PollFd fds, uint count, int timeoutMs);

        [StructLayout(LayoutKind.Sequential)]
        struct PollFd
        {
            public int Fd;
            public short Events;
            public short Revents;
        }

        readonly int _master, _slave;
        readonly List<byte> _received = new List<byte>();
        int _consumed;
        readonly Thread _reader;
        volatile bool _closing;

        public PtyDevice()
        {
            openpty(out _master, out _slave, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);
            // The byte array stands for the termios struct: it is read, set to raw and written
            // back immediately.
            byte[] termios = new byte[256];
            tcgetattr(_slave, termios);
            cfmakeraw(termios);
            tcsetattr(_slave, 0, termios);
            // The slave's device path, which tests put into the program's settings.
            PortName = Marshal.PtrToStringAnsi(ttyname(_slave));
            // The thread is a background thread, so it cannot keep the process alive.
            _reader = new Thread(ReadLoop) { IsBackground = true };
            _reader.Start();
        }

        public string PortName { get; private set; }

        /// <summary>Writes a settings file beside the test assembly, where the program reads it.</summary>
        public static void WriteSettings<T>(string fileName, T settings)
        {
            Serializer.ToXMLFile(settings, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, fileName));
        }

        /// <summary>Waits until the condition holds; false when it never does within the time.</summary>
        public static bool Until(Func<bool> condition, int timeoutMs = 10000)
        {
            DateTime end = DateTime.Now.AddMilliseconds(timeoutMs);
            // The condition is checked before the deadline, so one that already holds returns true
            // at once. Otherwise it is polled every 50 ms.
            while (!condition())
            {
                if (DateTime.Now > end)
                    return false;
                Thread.Sleep(50);
            }
            return true;
        }

        void ReadLoop()
        {
            byte[] buf = new byte[4096];
            // polls, so that the fds are closed only once this thread has ended: a closed fd's number is soon reused
            while (!_closing)
            {
                // Events 1 is POLLIN. The 100 ms timeout lets the loop see _closing even when
                // nothing arrives.
                PollFd pollFd = new PollFd() { Fd = _master, Events = 1 };
                if (poll(ref pollFd, 1, 100) <= 0)
                    continue;
                int n = (int)read(_master, buf, (IntPtr)buf.Length);
                // A read of 0 or an error ends the thread.
                if (n <= 0)
                    return;
                lock (_received)
                {
                    _received.AddRange(buf.Take(n));
                    // Wakes any Receive or WaitFor that is waiting for more bytes.
                    Monitor.PulseAll(_received);
                }
            }
        }

        /// <summary>The next count bytes the program wrote.</summary>
        public byte[] Receive(int count, int timeoutMs = 10000)
        {
            DateTime end = DateTime.Now.AddMilliseconds(timeoutMs);
            lock (_received)
            {
                while (_received.Count - _consumed < count)
                    if (!Monitor.Wait(_received, end - DateTime.Now > TimeSpan.Zero ? end - DateTime.Now : TimeSpan.Zero))
                        throw new TimeoutException("received " + (_received.Count - _consumed) + " of " + count + " bytes");
                // Bytes stay in the list; only the cursor moves, so WaitFor can still see them.
                byte[] data = _received.Skip(_consumed).Take(count).ToArray();
                _consumed += count;
                return data;
            }
        }

        /// <summary>Whether the program writes these bytes in a row within the time.</summary>
        public bool WaitFor(byte[] pattern, int timeoutMs)
        {
            DateTime end = DateTime.Now.AddMilliseconds(timeoutMs);
            lock (_received)
            {
                while (true)
                {
                    // The search always starts at index 0, ignoring _consumed, so it also matches
                    // bytes already taken by Receive.
                    for (int i = 0; i + pattern.Length <= _received.Count; i++)
                        if (_received.Skip(i).Take(pattern.Length).SequenceEqual(pattern))
                            return true;
                    TimeSpan left = end - DateTime.Now;
                    if (left <= TimeSpan.Zero || !Monitor.Wait(_received, left))
                        return false;
                }
            }
        }

        public void Send(byte[] data)
        {
            // Bytes written to the master arrive on the slave for the program to read.
            write(_master, data, (IntPtr)data.Length);
        }

        public void Send(string text)
        {
            Send(Encoding.ASCII.GetBytes(text));
        }

        public void Dispose()
        {
            _closing = true;
            // Joining first means the reader's poll and read can never use a descriptor after it
            // is closed.
            _reader.Join();
            close(_slave);
            close(_master);
        }
    }
}
