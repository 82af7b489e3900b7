using System;
using System.Diagnostics;
using System.IO;

namespace Brivono.RCPlus.Tests
{
    /// <summary>
    /// One simulated sound module (stubs/SoundModule/soundmodule.py) on a pty, reached through a
    /// link in a temp dir of its own, or at /dev/ttyUSB&lt;unique&gt; where Mono's SerialPort.GetPortNames
    /// lists it; killed and cleaned up on Dispose. The test host needs
    /// libptyfix.so preloaded (see the csproj) for SerialPort to open the pty.
    /// </summary>
    public sealed class SimulatedModule : IDisposable
    {
        private readonly Process process;
        private readonly string dir;

        public SimulatedModule(string model, string options = "", bool listedPort = false)
        {
            dir = Path.Combine(Path.GetTempPath(), "rcplus-module-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            Port = listedPort ? "/dev/ttyUSB" + Path.GetFileName(dir) : Path.Combine(dir, "tty");
            process = StandInWebServer.Start("SoundModule/soundmodule.py", string.Format("--model {0} --link \"{1}\" {2}", model, Port, options));
            // The simulator prints the pty path once the link is in place.
            process.StandardOutput.ReadLine();
        }

        public string Port { get; private set; }

        public SerialPortEndPoint EndPoint
        {
            get { return new SerialPortEndPoint(Port, null); }
        }

        /// <summary>
        /// The simulator's next log line (a mode change, a firmware image written or a produce
        /// command), or null after 10 s.
        /// </summary>
        public string ReadLine()
        {
            var line = process.StandardOutput.ReadLineAsync();
            return line.Wait(10000) ? line.Result : null;
        }

        /// <summary>
        /// Stops the simulator without closing its pty: the module no longer answers.
        /// </summary>
        public void Freeze()
        {
            Process.Start("kill", "-STOP " + process.Id).WaitForExit();
        }

        /// <summary>
        /// The module goes away: its pty closes.
        /// </summary>
        public void Kill()
        {
            if (!process.HasExited)
            {
                process.Kill();
                process.WaitForExit();
            }
        }

        public void Dispose()
        {
            Kill();
            File.Delete(Port);
            Directory.Delete(dir, true);
        }
    }
}
