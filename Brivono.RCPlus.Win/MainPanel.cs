/*
 * Hosts a set of full-size module panels and shows one at a time, choosing the panel from the kind
 * of navigation URL. The home and error panels are built up front. Device, local resource, sound
 * list and settings panels are created on first use and then cached. Each panel's
 * NavigateRequired, Navigated and TitleChanged events are wired back here: NavigateRequired
 * re-routes requests the sender does not own, Navigated keeps back and forward history in two
 * stacks and updates Url, and TitleChanged forwards the selected panel's title. Callers use the
 * Navigate overloads, Prev and Next, and listen to TitleChanged and CategoryChanged.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using Brivono.RCPlus.UI;
using System.Reflection;
using System.Linq;
using System.Drawing;
using Brivono.RCPlus.UI.Panels.Downloads;

namespace Brivono.RCPlus.Win
{
    public class MainPanel : DevExpress.XtraEditors.XtraUserControl
    {
        private static readonly Common.Logging.ILog log = Common.Logging.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);


        /// <summary>
        /// Pairs a module type with its instance; Instance stays null until GetDevicePanel builds
        /// that panel successfully.
        /// </summary>
        public class ModuleData
        {
            public Type ModuleType { get; private set; }
            public UI.ModuleBase Instance { get; set; }

            public ModuleData(Type type)
            {
                this.ModuleType = type;
            }

            public ModuleData(Type type, UI.ModuleBase instance)
            {
                this.ModuleType = type;
                this.Instance = instance;
            }
        }

        /// <summary>
        /// Maps a device model name to its module. Keys compare case-insensitively, so
        /// "ESS.Vehicle.Pro" finds the same entry as "ess.vehicle.pro".
        /// </summary>
        private readonly Dictionary<string, ModuleData> dicDeviceModules;
        /// <summary>
        /// Returns the live dictionary itself, so callers see instances as they are created.
        /// </summary>
        public Dictionary<string, ModuleData> Panels { get { return this.dicDeviceModules; } }
        private LocalResourceModule moduleResources;
        private SoundListModule moduleSounds;
        private SettingsModule moduleSettings;

        /// <summary>
        /// Back history, holding the URLs left by new and forward navigations. Prev pops from the
        /// top.
        /// </summary>
        private readonly Stack<NavigateUrl> stackPrev;
        /// <summary>
        /// Forward history, holding the URLs left by backward navigations. It is cleared whenever a
        /// new navigation is recorded.
        /// </summary>
        private readonly Stack<NavigateUrl> stackNext;
        private readonly HomeModule moduleHome;
        private readonly ErrorModule moduleError;
        private BrowserModule moduleBrowser;

        // Current Url
        private NavigateUrl currentUrl;

        /// <summary>
        /// The panel now shown. Only this panel's Navigated and TitleChanged events update history,
        /// Url and the title.
        /// </summary>
        private ModuleBase selectedPanel;

        private System.ComponentModel.IContainer components;

        public MainPanel()
            : base()
        {
            InitializeComponent();
            this.stackPrev = new Stack<NavigateUrl>();
            this.stackNext = new Stack<NavigateUrl>();

            this.moduleHome = new HomeModule();
            this.moduleHome.Dock = DockStyle.Fill;
            this.Controls.Add(this.moduleHome);

            // The lazy getters return moduleError when creation fails, so it must exist before any
            // navigation happens.
            this.moduleError = new ErrorModule();
            this.moduleError.Dock = DockStyle.Fill;
            this.Controls.Add(this.moduleError);
            // Each panel reports back through three events: a request to go elsewhere, a completed
            // navigation, and a title change.
            foreach (var panel in new ModuleBase[] { this.moduleHome, this.moduleError })
            {
                panel.NavigateRequired += panel_NavigateRequired;
                panel.Navigated += panel_Navigated;
                panel.TitleChanged += this.DetailsPanel_TitleChanged;
            }

            this.dicDeviceModules = new Dictionary<string, ModuleData>(StringComparer.OrdinalIgnoreCase);
            this.dicDeviceModules.Add("not-supported", new ModuleData(typeof(NotSupportedDeviceModule)));
            this.dicDeviceModules.Add("ess.vehicle.pro", new ModuleData(typeof(UI.Devices.EssVersion1.EssProModule)));
            this.dicDeviceModules.Add("ess.vehicle.one", new ModuleData(typeof(UI.Devices.EssVersion1.EssOneModule)));
            this.dicDeviceModules.Add("ess.vehicle.onex", new ModuleData(typeof(UI.Devices.EssVersion2.EssOnePlusModule)));
            this.dicDeviceModules.Add("ess.vehicle.pro2", new ModuleData(typeof(UI.Devices.EssVersion3.EssPro2Module)));

            // Only entries that already hold an instance are wired here. Instances created later
            // are wired in GetDevicePanel.
            foreach (var item in this.dicDeviceModules.Values)
            {
                var panel = item.Instance;
                if (panel == null)
                {
                    continue;
                }
                panel.NavigateRequired += panel_NavigateRequired;
                panel.Navigated += panel_Navigated;
                panel.TitleChanged += this.DetailsPanel_TitleChanged;
            }
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // Subscribes first and then runs the handler once, so settings already loaded are
            // applied as well as later reloads.
            WebsiteUrls.Default.SettingsLoaded += WebsiteUrls_SettingsLoaded;
            WebsiteUrls_SettingsLoaded(this, EventArgs.Empty);
        }

        private void WebsiteUrls_SettingsLoaded(object sender, EventArgs e)
        {
            // SettingsLoaded may be raised off the UI thread, so the call is re-run on the
            // control's thread through a synchronous Invoke.
            if (this.InvokeRequired)
            {
                this.Invoke(new EventHandler(WebsiteUrls_SettingsLoaded), sender, e);
                return;
            }
            var url = WebsiteUrls.Default.WebsiteHome;
        }

        /// <summary>
        /// Returns the cached panel for a model and creates it on first use. An empty or unknown
        /// model name falls back to the "not-supported" entry, so the dictionary indexer below
        /// always finds a key.
        /// </summary>
        private ModuleBase GetDevicePanel(string modelName)
        {
            if (string.IsNullOrEmpty(modelName) || !this.dicDeviceModules.ContainsKey(modelName))
            {
                modelName = "not-supported";
            }

            var data = this.dicDeviceModules[modelName];
            if (data.Instance != null)
            {
                return data.Instance;
            }
            // A failure while creating, adding or connecting the panel is logged, and the error
            // panel is returned instead. Instance is assigned only after ConnectCommand succeeds,
            // so a model that failed is tried again on its next request.
            try
            {
                var panel = Activator.CreateInstance(data.ModuleType) as ModuleBase;
                panel.Dock = DockStyle.Fill;
                panel.Location = new Point(0, 0);
                panel.Size = new Size(600, 480);
                // The panel starts hidden; Navigate makes it visible and brings it to the front
                // once it is selected.
                panel.Visible = false;
                this.Controls.Add(panel);
                panel.NavigateRequired += panel_NavigateRequired;
                panel.Navigated += panel_Navigated;
                panel.TitleChanged += this.DetailsPanel_TitleChanged;
                (this.FindForm() as MainForm).ConnectCommand(modelName, panel);
                data.Instance = panel;
                return data.Instance;
            }
            catch (Exception ex)
            {
                log.Error("Init Device Module Panel Error.", ex);
                return this.moduleError;
            }
        }

        /// <summary>
        /// Follows the same create-and-cache pattern as GetDevicePanel but has no form connection
        /// step. A failed creation leaves the field null, so the next call tries again.
        /// </summary>
        private ModuleBase GetLocalResourcePanel()
        {
            if (this.moduleResources != null)
            {
                return this.moduleResources;
            }
            try
            {
                var panel = new LocalResourceModule();
                panel.Dock = DockStyle.Fill;
                panel.Visible = false;
                this.Controls.Add(panel);
                panel.NavigateRequired += panel_NavigateRequired;
                panel.Navigated += panel_Navigated;
                panel.TitleChanged += this.DetailsPanel_TitleChanged;
                this.moduleResources = panel;
                return this.moduleResources;
            }
            catch (Exception ex)
            {
                log.Error("Init LocalResources Module Panel Error.", ex);
                return this.moduleError;
            }
        }

        private ModuleBase GetSoundListPanel()
        {
            if (this.moduleSounds != null)
            {
                return this.moduleSounds;
            }
            try
            {
                var panel = new SoundListModule();
                panel.Dock = DockStyle.Fill;
                panel.Visible = false;
                this.Controls.Add(panel);
                panel.NavigateRequired += panel_NavigateRequired;
                panel.Navigated += panel_Navigated;
                panel.TitleChanged += this.DetailsPanel_TitleChanged;
                // Forwards write requests from the sound list to the main form by sound Id. Events
                // without data are ignored.
                panel.WriteAudioRequired += (sender, e) =>
                {
                    if (e == null || e.Data == null)
                    {
                        return;
                    }
                    RCPlusSubject.MainForm.WriteAudio(e.Data.Id);
                };
                this.moduleSounds = panel;
                return this.moduleSounds;
            }
                catch (Exception ex)
            {
                log.Error("Init Sound List Module Panel Error.", ex);
                return this.moduleError;
            }
        }


        /// <summary>
        /// Unlike the other lazily built panels, this one is added already visible.
        /// </summary>
        private ModuleBase GetBrowserModule()
        {
            if (this.moduleBrowser != null)
            {
                return this.moduleBrowser;
            }
            try 
            { 
                var panel = new BrowserModule();
                panel.Dock = DockStyle.Fill;
                panel.Visible = true;
                this.Controls.Add(panel);
                panel.NavigateRequired += panel_NavigateRequired;
                panel.Navigated += panel_Navigated;
                panel.TitleChanged += this.DetailsPanel_TitleChanged;
                this.moduleBrowser = panel;
                return this.moduleBrowser;

            }
            catch (Exception ex)
            {
                log.Error("Init Browser Module Panel Error.", ex);
                return this.moduleError;
            }
        }


        private ModuleBase GetSettingsPanel()
        {
            if (this.moduleSettings != null)
            {
                return this.moduleSettings;
            }
            try
            {
                var panel = new SettingsModule();
                panel.Dock = DockStyle.Fill;
                panel.Visible = false;
                this.Controls.Add(panel);
                panel.NavigateRequired += panel_NavigateRequired;
                panel.Navigated += panel_Navigated;
                panel.TitleChanged += this.DetailsPanel_TitleChanged;
                this.moduleSettings = panel;
                return this.moduleSettings;
            }
            catch (Exception ex)
            {
                log.Error("Init Settings Module Panel Error.", ex);
                return this.moduleError;
            }
        }


        /// <summary>
        /// Works out which panel owns the requested URL, using the same routing as
        /// Navigate(NavigateArguments). When that panel is not the sender, the sender's own
        /// navigation is cancelled and the URL is routed through Navigate, so each panel handles
        /// only URLs it owns.
        /// </summary>
        void panel_NavigateRequired(object sender, NavigateRequiredEventArgs e)
        {
            ModuleBase detailsPanel = null;
            if (e.Url is DeviceNavigateUrl)
            {
                var deviceUrl = e.Url as DeviceNavigateUrl;
                detailsPanel = this.GetDevicePanel(deviceUrl.ModelName);
            }
            else if (e.Url is ResourceNavigateUrl)
            {
                detailsPanel = this.GetLocalResourcePanel();
            }
            else if (e.Url is SystemNavigateUrl)
            {
                var sysUrl = e.Url as SystemNavigateUrl;
                // A system module other than these three leaves detailsPanel null. Null never
                // equals the sender, so the request is re-routed, and Navigate sends it to the
                // error panel.
                switch (sysUrl.Module)
                {
                    case "home":
                        detailsPanel = this.moduleHome;
                        break;
                    case "settings":
                        detailsPanel = this.GetSettingsPanel();
                        break;
                    case "error":
                        detailsPanel = this.moduleError;
                        break;
                }
            }
            else
            {
                detailsPanel = this.GetSoundListPanel();
            }
            if (detailsPanel != sender)
            {
                e.Cancel = true;
                this.Navigate(e.Url);
            }
        }

        /// <summary>
        /// Runs after a panel finishes navigating. A URL equal to the current one is ignored, so
        /// reloads add no history, and events from panels that are not selected are ignored too.
        /// History is updated before Url is reassigned, because the History methods read Url as the
        /// page being left.
        /// </summary>
        void panel_Navigated(object sender, NavigatedEventArgs e)
        {
            if (this.Url == e.Arguments.Url)
            {
                return;
            }
            var panel = sender as ModuleBase;
            if (this.selectedPanel == panel)
            {
                // Example: at A, a new navigation to B pushes A onto the back stack and clears the
                // forward stack. Prev then pops A and, once that completes, pushes B onto the
                // forward stack. Next pops B and pushes A back.
                switch (e.Arguments.Direction)
                {
                    case NavigateDirection.New:
                        this.HistoryNew();
                        break;
                    case NavigateDirection.Forward:
                        this.HistoryForward();
                        break;
                    case NavigateDirection.Backward:
                        this.HistoryBackward();
                        break;
                }
                this.Url = e.Arguments.Url;
            }
        }

        /// <summary>
        /// Title changes from panels that are not selected are dropped, so hidden panels cannot
        /// change the host's title.
        /// </summary>
        void DetailsPanel_TitleChanged(object sender, EventArgs e)
        {
            if (sender != this.selectedPanel)
            {
                return;
            }
            this.SetTitle(this.selectedPanel.Title, this.selectedPanel.SubTitle);
        }

        /// <summary>
        /// Raises TitleChanged only when the title or category really differs, so repeated updates
        /// with the same text raise no event.
        /// </summary>
        private void SetTitle(string title, string category)
        {
            if (this.Title == title && this.Category == category)
            {
                return;
            }
            this.Title = title;
            this.Category = category;
            if (this.TitleChanged != null)
            {
                this.TitleChanged(this, EventArgs.Empty);
            }
        }


        /// <summary>
        /// The current location. It is set only after the selected panel reports a completed
        /// navigation, not when Navigate is called. A change raises CategoryChanged, not
        /// TitleChanged.
        /// </summary>
        public NavigateUrl Url
        {
            get { return this.currentUrl; }
            private set
            {
                if (this.currentUrl == value)
                {
                    return;
                }
                this.currentUrl = value;
                if (this.CategoryChanged != null)
                {
                    this.CategoryChanged(this, EventArgs.Empty);
                }
            }
        }

        public string Title { get; protected set; }
        public string Category { get; protected set; }

        public event EventHandler TitleChanged;

        public event EventHandler CategoryChanged;

        /// <summary>
        /// Guid.Empty unless the current URL is a device URL.
        /// </summary>
        public Guid DeviceId 
        {
            get
            {
                var url = currentUrl as DeviceNavigateUrl;
                if (url == null)
                {
                    return Guid.Empty;
                }
                return url.DeviceId;
            }
        }


        /// <summary>
        /// Goto Previous Item.
        /// </summary>
        public void Prev()
        {
            // Does nothing when the back history is empty. The popped URL is navigated as
            // Backward, so panel_Navigated pushes the page being left onto the forward stack.
            if (this.stackPrev.Count < 1)
            {
                return;
            }
            var url = this.stackPrev.Pop();
            this.Navigate(new NavigateArguments(url, NavigateDirection.Backward));
        }

        /// <summary>
        /// Goto Next Item.
        /// </summary>
        public void Next()
        {
            // Does nothing when the forward history is empty. The popped URL is navigated as
            // Forward, so the page being left returns to the back stack.
            if (this.stackNext.Count < 1)
            {
                return;
            }
            var url = this.stackNext.Pop();
            this.Navigate(new NavigateArguments(url, NavigateDirection.Forward));
        }

        public void Navigate(DeviceEntry entry)
        {
            // A null entry means no device, which shows the home panel.
            if (entry == null)
            {
                this.Navigate(new SystemNavigateUrl("home"));
                return;
            }
            this.Navigate(new DeviceNavigateUrl(entry));
        }

        public void Navigate(string urlString)
        {
            this.Navigate(NavigateUrl.Parse(urlString));
        }

        public void Navigate(Uri url)
        {
            this.Navigate(NavigateUrl.Parse(url));
        }
        
        public void Navigate(WebsiteCategory category)
        {
            this.Navigate(NavigateUrl.Parse(category.Url));
        }

        public void Navigate(NavigateUrl url)
        {
            // A null URL is dropped without changing the panel or the history.
            if (url == null)
            {
                return;
            }
            // Ignore 'about:blank'
            if (url is WebNavigateUrl && (url as WebNavigateUrl).Uri.ToString() == "about:blank")
            {
                return;
            }
            // Direct requests are always recorded as New, which clears the forward history once
            // the navigation completes.
            this.Navigate(new NavigateArguments(url, NavigateDirection.New));
        }

        /// <summary>
        /// Check For Url.
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        private bool IsValid(NavigateUrl url)
        {
            // Decides whether a URL may enter history. Null is rejected, web URLs need an http or
            // https scheme, and every other URL kind is accepted.
            if(url == null) 
            {
                return false;
            }
            if (url is WebNavigateUrl)
            {
                var webUrl = url as WebNavigateUrl;
                if (webUrl.Uri == null)
                {
                    return false;
                }
                switch (webUrl.Uri.Scheme)
                {
                    case "http":
                    case "https":
                        break;
                    default:
                        return false;
                }
            }
            return true;
        }

        private void HistoryNew()
        {
            var url = this.Url;
            // Skips the push when the top of the stack already holds the same URL, so repeats do
            // not stack up. The forward stack is cleared either way.
            if (this.stackPrev.Count < 1 || this.stackPrev.Peek() != url)
            {
                if (IsValid(url))
                {
                    this.stackPrev.Push(url);
                }
            }
            this.stackNext.Clear();
        }

        private void HistoryBackward()
        {
            var url = this.Url;
            // The page being left goes onto the forward stack so that Next can return to it,
            // unless it already sits on top.
            if (this.stackNext.Count < 1 || this.stackNext.Peek() != url)
            {
                if (IsValid(url))
                {
                    this.stackNext.Push(url);
                }
            }
        }

        private void HistoryForward()
        {
            var url = this.Url;
            // Moving forward puts the page being left back onto the back stack and leaves the rest
            // of the forward stack as it is.
            if(this.stackPrev.Count < 1 || this.stackPrev.Peek() != url)
            {
                if (IsValid(url))
                {
                    this.stackPrev.Push(url);
                }
            }
        }

        /// <summary>
        /// Builds the back-stack text oldest first. Stack enumeration starts at the top, and each
        /// line is inserted at the front, so with A then B pushed the text reads "2: A" followed by
        /// "1: B".
        /// </summary>
        private void OutputHistory()
        {
            var builder = new StringBuilder();
            int index = 0;
            foreach (var item in this.stackPrev)
            {
                builder.Insert(0, "  " + (index + 1) + ": " + item + "\r\n");
                index++;
            }
            index = 0;
            foreach (var item in this.stackNext)
            {
                index++;
            }
        }

        /// <summary>
        /// Every public Navigate overload ends here. The panel is chosen by URL kind: a device URL
        /// by model name, a resource URL, or a system module, and any other URL kind goes to the
        /// sound list panel. The selected panel is then shown on top and handed the arguments. Url
        /// and history change later, when that panel raises Navigated.
        /// </summary>
        public void Navigate(NavigateArguments args)
        {
            ModuleBase detailsPanel = null;
            if (args.Url is DeviceNavigateUrl)
            {
                var deviceUrl = args.Url as DeviceNavigateUrl;
                detailsPanel = this.GetDevicePanel(deviceUrl.ModelName);
            }
            else if (args.Url is ResourceNavigateUrl)
            {
                detailsPanel = this.GetLocalResourcePanel();
            }
            else if (args.Url is SystemNavigateUrl)
            {
                var sysUrl = args.Url as SystemNavigateUrl;
                // A system module other than home or settings shows the error page.
                switch (sysUrl.Module)
                {
                    case "home":
                        detailsPanel = this.moduleHome;
                        break;
                    case "settings":
                        detailsPanel = this.GetSettingsPanel();
                        break;
                    default:
                        detailsPanel = this.moduleError;
                        break;
                }
            }
            else
            {
                detailsPanel = this.GetSoundListPanel();
            }
            // On a real panel switch, the old panel gets LostVisible and the title is taken from
            // the new one. Navigating within the same panel only re-shows it and forwards the
            // arguments.
            if (this.selectedPanel != detailsPanel)
            {
                if (this.selectedPanel != null)
                {
                    this.selectedPanel.LostVisible();
                }
                this.selectedPanel = detailsPanel;
                this.SetTitle(detailsPanel.Title, detailsPanel.SubTitle);
            }
            detailsPanel.Visible = true;
            detailsPanel.BringToFront();
            detailsPanel.Navigate(args);
        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }


        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // MainPanel
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.Name = "MainPanel";
            this.Size = new System.Drawing.Size(600, 480);
            this.ResumeLayout(false);

        }

        #endregion
    }
}
