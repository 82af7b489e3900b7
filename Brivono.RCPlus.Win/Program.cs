/*
 * Sets up logging and the UI culture, then either opens the package viewer for an .rcx path given
 * on the command line or picks the server and runs the main window.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Brivono.RCPlus.Win.Forms;
using Brivono.Utils;

namespace Brivono.RCPlus.Win
{
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            // The instance is kept only through ProgramBase.Default; null takes the process
            // arguments.
            new ProgramBase(typeof(Program), null, Path.Combine(GlobalSettings.StartupPath, "logs"));
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            System.Threading.Thread.CurrentThread.CurrentUICulture = GlobalSettings.Default.CurrentUICulture;

            // A package path on the command line opens the package viewer.
            var packageFile = args.FirstOrDefault(a => a.EndsWith(".rcx", StringComparison.OrdinalIgnoreCase));
            if (packageFile != null)
            {
                Application.Run(new PackageViewForm(packageFile));
                return;
            }

            // Runs before MainForm is created, so WebsiteUrls already hold the saved server's
            // addresses and any switch dialog has closed.
            ServerSwitch.SelectServer();
            var form = new MainForm();
            RCPlusSubject.MainForm = form;
            Application.Run(form);
        }
    }
}
