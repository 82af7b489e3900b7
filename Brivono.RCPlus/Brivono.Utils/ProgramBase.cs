using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Layout;

namespace Brivono.Utils
{
    /// <summary>
    /// Start-up helper of a program: its log4net logger (a log file in the given folder), its
    /// <c>key=value</c> command-line arguments and a restart with administrator rights.
    /// </summary>
    public class ProgramBase
    {
        private readonly Type programType;
        private readonly string[] args;

        public static ProgramBase Default { get; private set; }

        public ILog Logger { get; private set; }

        /// <param name="args">The arguments; null takes those of the process.</param>
        public ProgramBase(Type programType, string[] args, string logFolder)
        {
            this.programType = programType;
            this.args = args ?? Environment.GetCommandLineArgs().Skip(1).ToArray();

            if (!string.IsNullOrEmpty(logFolder))
            {
                var layout = new PatternLayout("%date [%thread] %-5level %logger - %message%newline");
                layout.ActivateOptions();
                var appender = new FileAppender
                {
                    File = Path.Combine(logFolder.Replace('\\', Path.DirectorySeparatorChar), programType.Assembly.GetName().Name + ".log"),
                    AppendToFile = true,
                    LockingModel = new FileAppender.MinimalLock(),
                    Layout = layout,
                };
                appender.ActivateOptions();
                BasicConfigurator.Configure(LogManager.GetRepository(programType.Assembly), appender);
            }
            this.Logger = LogManager.GetLogger(programType);
            Default = this;
        }

        /// <summary>
        /// The value of the first <c>key=value</c> argument whose key matches (case ignored).
        /// </summary>
        public string GetArgument(string key, string defaultValue)
        {
            foreach (var arg in this.args)
            {
                int i = arg.IndexOf('=');
                if (i > 0 && string.Equals(arg.Substring(0, i).Trim(), key, StringComparison.OrdinalIgnoreCase))
                {
                    return arg.Substring(i + 1);
                }
            }
            return defaultValue;
        }

        /// <summary>
        /// Starts the program again with the same arguments through the "runas" verb (UAC
        /// prompt); with <paramref name="exitCurrent"/> this process then ends.
        /// </summary>
        public void RestartAsAdmin(bool exitCurrent)
        {
            var psi = new ProcessStartInfo
            {
                FileName = this.programType.Assembly.Location,
                Arguments = string.Join(" ", this.args.Select(a => "\"" + a + "\"")),
                WorkingDirectory = Environment.CurrentDirectory,
                UseShellExecute = true,
                Verb = "runas",
            };
            Process.Start(psi);
            if (exitCurrent)
            {
                Environment.Exit(0);
            }
        }
    }
}
