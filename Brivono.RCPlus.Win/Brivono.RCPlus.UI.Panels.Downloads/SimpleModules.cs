/*
 * Holds the pages that show one fixed text through TextModule, and BrowserModule, which shows a
 * web page whose scripts can reach a WebPageMonitor object. The text pages set their title and
 * text once, in their constructors. The browser navigates only when the argument URL is a
 * WebNavigateUrl.
 */
using System.Windows.Forms;

namespace Brivono.RCPlus.UI.Panels.Downloads
{
    /// <summary>
    /// A page that shows one text.
    /// </summary>
    public abstract class TextModule : ModuleBase
    {
        /// <summary>
        /// Protected so that subclasses can change the text after construction.
        /// </summary>
        protected readonly Label labelText = new Label { Dock = DockStyle.Fill, TextAlign = System.Drawing.ContentAlignment.MiddleCenter };

        protected TextModule(string title, string text)
        {
            this.Title = title;
            this.labelText.Text = text;
            this.Controls.Add(this.labelText);
        }
    }

    public class HomeModule : TextModule
    {
        public HomeModule()
            : base("Home", "Connect a sound module, or choose a page above.")
        {
        }
    }

    public class ErrorModule : TextModule
    {
        public ErrorModule()
            : base(SR.Error, "The page could not be opened.")
        {
        }
    }

    public class NotSupportedDeviceModule : TextModule
    {
        public NotSupportedDeviceModule()
            : base(SR.NotSupportedDevice, SR.TheDeviceIsNotSupported)
        {
        }
    }

    /// <summary>
    /// Web pages with the page bridge as their script object.
    /// </summary>
    public class BrowserModule : ModuleBase
    {
        private readonly WebBrowser browser = new WebBrowser { Dock = DockStyle.Fill };

        public BrowserModule()
        {
            this.Title = SR.Browser;
            // ObjectForScripting is the object that page scripts reach as window.external.
            this.browser.ObjectForScripting = new WebPageMonitor(this.browser);
            this.Controls.Add(this.browser);
        }

        public override void Navigate(NavigateArguments args)
        {
            var url = args.Url as WebNavigateUrl;
            // Any other URL kind leaves the current page showing; base.Navigate runs in both
            // cases.
            if (url != null)
            {
                this.browser.Navigate(url.Uri);
            }
            base.Navigate(args);
        }
    }
}
