/*
 * Command-line entry point that reads the name, audio, output and target arguments, checks them,
 * runs AudioBuilder and prints a single result line. It exits with 4 for a missing or unrecognised
 * argument, 5 if the build throws, and 0 on success, after reading the built package back to get
 * its id.
 */
using Brivono.RCPlus;
using Brivono.RCPlus.ResourceBuilder;
using Brivono.Utils;
using System;
using System.Windows.Forms;

namespace Brivono.RCPlus.ResourceBuilder.WinLite
{
    class Program
    {
        private readonly static log4net.ILog log;
        private readonly static ProgramBase program;

        /// <summary>
        /// Runs before Main, so the logger and argument access are ready by the time Main reads its
        /// arguments; logs go to a logs folder under the startup path.
        /// </summary>
        static Program()
        {
            var path = System.IO.Path.Combine(Application.StartupPath, "logs\\");
            program = new ProgramBase(typeof(Program), null, path);
            log = program.Logger;
        }

        static int Main()
        {
            // Each argument defaults to null when absent, which the IsNullOrEmpty checks below
            // turn into exit code 4.
            var nameStr = program.GetArgument("name", null);
            var audioFile = program.GetArgument("audio", null);
            var outputFile = program.GetArgument("output", null);
            var targetStr = program.GetArgument("target", null);

            if (string.IsNullOrEmpty(nameStr))
            {
                Console.WriteLine("ERROR: Parameter name is missing.");
                return 4;
            }
            if (string.IsNullOrEmpty(audioFile))
            {
                Console.WriteLine("ERROR: Parameter audio is missing.");
                return 4;
            }
            if (string.IsNullOrEmpty(outputFile))
            {
                Console.WriteLine("ERROR: Parameter output is missing.");
                return 4;
            }
            if (string.IsNullOrEmpty(targetStr))
            {
                Console.WriteLine("ERROR: Parameter target is missing.");
                return 4;
            }
            // The value is trimmed before parsing, and an unrecognised value comes back as
            // Unknown.
            VehicleTypes targetVehicle = VehicleTypeData.Parse(targetStr?.Trim());
            if (targetVehicle == VehicleTypes.Unknown)
            {
                Console.WriteLine("ERROR: Parameter target is error, must be Vehicle or Aircraft.");
                return 4;
            }
            if (string.IsNullOrEmpty(targetStr))
            {
                Console.WriteLine("ERROR: Parameter target is missing.");
                return 4;
            }

            var builder = new AudioBuilder(audioFile, targetVehicle, outputFile);
            try
            {
                builder.Build();
            }
            catch (Exception ex)
            {
                Console.WriteLine("ERROR: " + ex.Message);
                return 5;
            }

            // The output file is reopened as a zip to read its package id; this runs outside the
            // try block, so errors here are not turned into exit code 5.
            var guid = ResourcePackage.FromZip(outputFile).Id;
            var time = DateTime.Now;
            // Success prints the package id and the local time in sortable format, which other
            // tools can parse.
            Console.WriteLine("OK: " + guid.ToString("N").ToLower() + " " + time.ToString("s"));
            return 0;
        }
    }
}
