using System;

namespace Brivono.RCPlus.UI
{
    /// <summary>
    /// A page of the main panel. The panel shows it and calls Navigate; the page shows the
    /// address and raises Navigated. Before a page follows an address of its own it raises
    /// NavigateRequired, and a handler that routes the address elsewhere cancels it.
    /// </summary>
    public abstract class ModuleBase : DevExpress.XtraEditors.XtraUserControl
    {
        private string title;
        private string subTitle;

        protected ModuleBase()
        {
        }

        public event EventHandler<NavigateRequiredEventArgs> NavigateRequired;

        public event EventHandler<NavigatedEventArgs> Navigated;

        public event EventHandler TitleChanged;

        public string Title
        {
            get { return title; }
            protected set
            {
                if (title == value)
                {
                    return;
                }
                title = value;
                OnTitleChanged(EventArgs.Empty);
            }
        }

        public string SubTitle
        {
            get { return subTitle; }
            protected set
            {
                if (subTitle == value)
                {
                    return;
                }
                subTitle = value;
                OnTitleChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Shows the address; pages override it to load their content and call the base, which
        /// raises Navigated.
        /// </summary>
        public virtual void Navigate(NavigateArguments args)
        {
            OnNavigated(new NavigatedEventArgs(args));
        }

        /// <summary>
        /// Called when another page takes the panel's place.
        /// </summary>
        public virtual void LostVisible()
        {
            this.Visible = false;
        }

        /// <summary>
        /// Returns true when no handler cancelled, i.e. the page goes to the address itself.
        /// </summary>
        protected virtual bool OnNavigateRequired(NavigateRequiredEventArgs e)
        {
            if (NavigateRequired != null)
            {
                NavigateRequired(this, e);
            }
            return !e.Cancel;
        }

        protected virtual void OnNavigated(NavigatedEventArgs e)
        {
            if (Navigated != null)
            {
                Navigated(this, e);
            }
        }

        protected virtual void OnTitleChanged(EventArgs e)
        {
            if (TitleChanged != null)
            {
                TitleChanged(this, e);
            }
        }
    }
}
