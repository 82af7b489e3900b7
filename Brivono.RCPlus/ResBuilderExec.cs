/*
 * Runs an external builder executable that sits beside the application, passing an audio name,
 * audio file, target vehicle type and output path as quoted key=value arguments. The builder's
 * standard output is read line by line. An OK line yields its text as the result, an ERROR line
 * becomes a ResBuilderExecException, and every other failure is wrapped in one too.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;

namespace Brivono.RCPlus
{
    [Serializable]
    public class ResBuilderExecException : Exception
    {
        public ResBuilderExecException(string message) : base(message)
        {

        }
    }
    public class ResBuilderExec
    {
        private static string EscapeArgument(string value)
        {
            // Null or empty values become empty quoted arguments.
            if (string.IsNullOrEmpty(value))
                return string.Empty;
            // Follows the Windows command-line quoting rules: backslashes before a quote are
            // doubled and the quote is escaped, so a\"b becomes a\\\"b. Trailing backslashes are
            // then doubled, so C:\out\ inside quotes does not escape the closing quote.
            var escaped = Regex.Replace(value, @"(\\*)""", "$1$1\\\"");
            return Regex.Replace(escaped, @"(\\+)$", "$1$1");
        }

        private static string ExecuteBuilder 
            (string audioName, string audioFileName, VehicleTypes target, string outputFileName, int timeout = 0)
        {
            string arguments =
                   string.Format("name=\"{0}\" audio=\"{1}\" target=\"{2}\" output=\"{3}\"",
                   EscapeArgument(audioName),
                   EscapeArgument(audioFileName),
                   target.ToString(),
                   EscapeArgument(outputFileName)
                  );
            Process p = null;
            StreamReader output = null;
            try
            {
                ProcessStartInfo psi = new ProcessStartInfo
                {
                    FileName = exeLocation,
                    Arguments = arguments,
                    RedirectStandardOutput = true,
                    RedirectStandardInput = false,
                    RedirectStandardError = false,
                    CreateNoWindow = true,
                    UseShellExecute = false,
                };
                p = new Process { StartInfo = psi };
                p.Start();
                output = p.StandardOutput;
                // Read while the builder runs, so that it never waits on a full pipe.
                System.Threading.Tasks.Task<string> text = output.ReadToEndAsync();

                if (timeout > 0)
                {
                    // With a positive timeout the builder is killed once it overruns. A timeout of
                    // zero sets no limit, because text.Result below blocks until the output ends.
                    if (!p.WaitForExit(timeout))
                    {
                        p.Kill();
                    }
                }
                // Drops blank lines; the first ERROR or OK line decides the outcome. Example: the
                // lines Working and OK: done.bin return done.bin.
                string[] outputs = text.Result.Split(new string[] { "\r\n", "\r", "\n" }, StringSplitOptions.RemoveEmptyEntries);
                string info = null;
                bool isOk = false;
                foreach (string line in outputs)
                {
                    if (line.StartsWith("ERROR"))
                    {
                        isOk = false;
                        throw new ResBuilderExecException(line.Substring(5).TrimStart(':').Trim());
                    }
                    else if (line.StartsWith("OK"))
                    {
                        isOk = true;
                        info = line.Substring(2).TrimStart(':').Trim();
                        break;
                    }
                    else
                    {
                        // Keeps the latest other line, so the failure message can show it when no
                        // OK line appears.
                        info = line;
                    }
                }
                if (!isOk)
                {
                    throw new Exception("Error output string：" + info);
                }
                return info;
            }
            catch (ResBuilderExecException ex)
            {
                // Lets errors reported by the builder pass through rather than being wrapped
                // below.
                throw ex;
            }
            catch (Exception ex)
            {
                // Start failures, a missing OK line and any other error are reported together with
                // the executable path.
                throw new ResBuilderExecException(string.Format("Unknown error. Please check exec file {0}: {1}", exeLocation, ex.Message));
            }
            finally
            {
                if (output != null) output.Dispose();
                if (p != null) p.Dispose();
            }
        }
        /// <summary>
        /// Resolved against the application base directory, not the current directory.
        /// </summary>
        private static readonly string exeLocation = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ResBuildLite.exe");

        private ResBuilderExec()
        {
        }
        public static string Build(string audioName, string audioFileName, VehicleTypes target, string outputFileName)
        { 
           // Public calls always use a timeout of 5000 milliseconds.
           return ExecuteBuilder(audioName,audioFileName, target, outputFileName, 5000);
           
        }
    }
}
