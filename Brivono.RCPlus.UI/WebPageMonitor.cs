/*
 * Bridges a WebBrowser page and the application. Its public lower-case methods and properties are
 * COM-visible, the form WebBrowser requires for an object exposed to page script, and they let the
 * page report categories, check and start downloads, open packages and ask for login.
 * setDocumentCompleted parses the page's category XML, fills a fixed 32-slot array of sub-category
 * items, rebuilds the WebForm host and raises DocumentCompleted. download stores a per-resource
 * callback in dicCallbacks; the DownloadManager progress and completion handlers look it up by
 * package id and drop it when the job ends.
 */
#region user
using Common.Logging;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Forms;
#endregion

namespace Brivono.RCPlus.UI
{
    //-----------------------------------------------------------------------
    [System.Runtime.InteropServices.ComVisible(true)]
    [System.Security.Permissions.PermissionSet(System.Security.Permissions.SecurityAction.Demand, Name = "FullTrust")]
    public class WebPageMonitor
	{
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        //-------------------------------------------------------------------
        private readonly WebBrowser browser;
        /// <summary>
        /// Replaced by a new WebForm on every setDocumentCompletedInternal call; null until the
        /// first one.
        /// </summary>
        private WebUI.WebForm webForm;
        private readonly Regex regexCommandItem;
        /// <summary>
        /// Fixed at 32 entries; unused slots hold null, so readers must skip nulls.
        /// </summary>
        private readonly WebUrlItem[] webPageItems = new WebUrlItem[32];
        /// <summary>
        /// Maps a resource GUID to the object passed to download; there is at most one callback per
        /// GUID, and a later download call replaces it.
        /// </summary>
        private readonly Dictionary<Guid, object> dicCallbacks = new Dictionary<Guid, object>();
        //-------------------------------------------------------------------
        public WebPageMonitor(WebBrowser browser)
        {
            this.browser = browser;
            // The handler is empty, so completion is reported only when the page calls
            // setDocumentCompleted.
            browser.DocumentCompleted += new WebBrowserDocumentCompletedEventHandler(browser_DocumentCompleted);

            // Matches a button tag whose url and checked attributes appear in that order with
            // double quotes, capturing its text as title.
            string pattern = "<button url=\"(?<url>[^\"]+)\" checked=\"(?<checked>[^\"]+)\">(?<title>[^<]+)</button>";
            regexCommandItem = new Regex(pattern, RegexOptions.IgnoreCase | RegexOptions.Singleline);

            // Subscribed on the shared DownloadManager, so this instance hears events for every
            // job and filters them through dicCallbacks.
            DownloadManager.Default.DownloadProgressChanged += new EventHandler<DownloadJobProgressChangedEventArgs>(Default_DownloadProgressChanged);
            DownloadManager.Default.DownloadCompleted += new EventHandler<DownloadJobCompletedEventArgs>(Default_DownloadCompleted);
        }
        //-------------------------------------------------------------------
        private void Default_DownloadCompleted(object sender, DownloadJobCompletedEventArgs e)
        {
            // Jobs with no callback registered here are ignored.
            if (!dicCallbacks.ContainsKey(e.PackageId))
            {
                return;
            }

            // Errors from the callback are swallowed so that the entry is still removed below.
            try
            {
                dynamic callback = dicCallbacks[e.PackageId];
                // Completed receives true only when the job was neither cancelled nor failed.
                callback.Completed(!e.Cancelled && e.Error == null);
            }
            catch (Exception) { }

            // After removal, later events for this id are ignored until download registers it
            // again.
            dicCallbacks.Remove(e.PackageId);
        }
        //-------------------------------------------------------------------
        private void Default_DownloadProgressChanged(object sender, DownloadJobProgressChangedEventArgs e)
        {
            if (!dicCallbacks.ContainsKey(e.PackageId))
            {
                return;
            }

            try
            {
                dynamic callback = dicCallbacks[e.PackageId];
                callback.ProgressChanged(e.ProgressPercentage);
            }
            catch (Exception) { }
        }
        //-------------------------------------------------------------------
        private void browser_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {

        }
        //-------------------------------------------------------------------
        private bool TryParseCommandItem(string webPage, out string title, out Uri url, out bool isChecked)
        {
            // The out values are set before any check, so a false return leaves empty defaults.
            title = "";
            url = null;
            isChecked = false;

            if (string.IsNullOrEmpty(webPage))
            {
                return false;
            }

            // Only the first matching button is read.
            Match m = regexCommandItem.Match(webPage);
            if (!m.Success)
            {
                return false;
            }

            Uri baseUrl = browser.Url;

            title = m.Groups["title"].Value;
            // A relative url attribute is resolved against the browser's current address.
            url = new Uri(baseUrl, m.Groups["url"].Value);
            // bool.Parse accepts only "true" or "false", ignoring case; any other value throws
            // FormatException instead of returning false.
            isChecked = bool.Parse(m.Groups["checked"].Value);
            return true;
        }
        //-------------------------------------------------------------------
        public event EventHandler DocumentCompleted;
        //-------------------------------------------------------------------
        public void setDocumentCompletedInternal(CategoryItem[] subCategories, CategoryItem[] categoryPath)
        {
            // CategoryId is the Name of the first path element, or empty when there is no path.
            this.CategoryId = categoryPath == null || categoryPath.Length < 1 ? "" : categoryPath[0].Name;

            // At most 32 sub-categories are kept; with 40, the last 8 are dropped, and with 5,
            // slots 5 to 31 are cleared by the second loop.
            int count = Math.Min(webPageItems.Length, subCategories == null ? 0 : subCategories.Length);
            for (int i = 0; i < count; i++)
            {
                bool isChecked = false;
                // A sub-category is marked checked when some element of the current path has the
                // same Id.
                if (categoryPath != null)
                {
                    foreach (CategoryItem item in categoryPath)
                    {
                        if (item.Id == subCategories[i].Id)
                        {
                            isChecked = true;
                            break;
                        }
                    }
                }

                webPageItems[i] = new WebUrlItem(subCategories[i].DisplayName, subCategories[i].Url, isChecked);
            }
            // Clears slots left over from an earlier call that had more sub-categories.
            for (int i = count; i < webPageItems.Length; i++)
            {
                webPageItems[i] = null;
            }

            if (webForm != null)
            {
                webForm = null;
            }
            webForm = new WebUI.WebForm(browser);

            try
            {
                // Joins display names with " > "; a path of A, B, C gives "A > B > C".
                string path = "";
                if (categoryPath != null)
                {
                    foreach (CategoryItem item in categoryPath)
                    {
                        if (!string.IsNullOrEmpty(path))
                        {
                            path += " > ";
                        }
                        path += item.DisplayName;
                    }
                }

                this.Title = path;
            }
            finally
            {
                // Runs in finally, so the host is initialized and DocumentCompleted is raised even
                // if building the title throws.
                webForm.Initialize();

                //-------
                if (DocumentCompleted != null)
                {
                    DocumentCompleted(this, EventArgs.Empty);
                }
            }
        }

        //-------------------------------------------------------------------
        public void setDocumentCompleted(string subCategories, string fullPath)
        {
            // Both strings are category XML; URLs inside them are resolved against the current
            // page address.
            this.setDocumentCompletedInternal(CategoryItem.FromXml(subCategories, browser.Url), CategoryItem.FromXml(fullPath, browser.Url));
        }

        //-------------------------------------------------------------------
        public bool isDownloaded(string resourceGuid)
        {
            // With no logged-in user, nothing counts as downloaded.
            if (LocalUserManager.Default.CurrentUser == null)
            {
                return false;
            }

            Guid guid = Guid.Parse(resourceGuid);
            // True only when the download manager has the package and the current user's Resources
            // contain the GUID.
            return DownloadManager.Default.IsDownloaded(guid, false) && LocalUserManager.Default.CurrentUser.Resources.Contains(guid);
        }

        //-------------------------------------------------------------------
        private string GetDefaultUserAgent()
        {
            // Reads navigator.userAgent from the page's script window by late-bound reflection, so
            // the download job gets the same user-agent string as the page.
            object window = browser.Document.Window.DomWindow;
            object navigator = window.GetType().InvokeMember("navigator", BindingFlags.GetProperty, null, window, new object[0]);
            return navigator.GetType().InvokeMember("userAgent", BindingFlags.GetProperty, null, navigator, new object[0]).ToString();
        }

        //-------------------------------------------------------------------
        public void alert(object message)
        {
            // A null message is shown as "NULL".
            MessageBox.Show(browser, message == null ? "NULL" : message.ToString(), "Information");
        }

        //-------------------------------------------------------------------
        public void login()
        {
            RCPlusSubject.MainForm.Login();
        }

        //-------------------------------------------------------------------
        public void download(string resourceGuid, string title, string baseUrl, string urlString, object callback)
        {
            Guid guid = Guid.Parse(resourceGuid);
            // The callback is registered before the job starts, so progress and completion events
            // can find it.
            if (dicCallbacks.ContainsKey(guid))
            {
                dicCallbacks[guid] = callback;
            }
            else
            {
                dicCallbacks.Add(guid, callback);
            }

            // urlString may be relative to baseUrl; new Uri(baseUrl) throws if baseUrl is not
            // absolute.
            Uri url = new Uri(new Uri(baseUrl), urlString);
            // The page's cookies are passed to the job along with the user agent.
            string cookie = browser.Document.Cookie;
            string userAgent = GetDefaultUserAgent();

            DownloadJob job = DownloadManager.Default.CreateJob(guid, title, url, cookie, userAgent);
            // The callback's Started is called only after Start returns; if anything earlier
            // throws, the callback stays registered but Started is never called.
            job.Start();
            ((dynamic)callback).Started();
        }

        //-------------------------------------------------------------------
        public void cancelDownload(string resourceGuid)
        {
            Guid guid = Guid.Parse(resourceGuid);
            // Only asks the manager to cancel; the callback is removed by the completion handler
            // if that event is raised.
            DownloadManager.Default.CancelJob(guid);
        }

        //-------------------------------------------------------------------
        public void openPackage(string resourceGuid)
        {
            Guid guid = Guid.Parse(resourceGuid);

            // The empty GUID is ignored rather than passed on.
            if (guid == Guid.Empty)
            {
                return;
            }
            
            RCPlusSubject.MainForm.WriteAudio(guid);
        }

        //-------------------------------------------------------------------
        public string Name
        {
            get { return "RC+"; }
        }

        //-------------------------------------------------------------------
        public string Version
        {
            get { return Assembly.GetExecutingAssembly().GetName().Version.ToString(); }
        }

        //-------------------------------------------------------------------
        public WebUI.WebForm Host
        {
            get { return webForm; }
        }

        //-------------------------------------------------------------------
        public string Title { get; private set; }

        //-------------------------------------------------------------------
        public string CategoryId { get; private set; }

        //-------------------------------------------------------------------
        public WebUrlItem[] WebPageItems
        {
            // Returns the live array, not a copy, so later setDocumentCompletedInternal calls
            // change what earlier callers see.
            get { return webPageItems; }
        }
        //-------------------------------------------------------------------
	}
}
