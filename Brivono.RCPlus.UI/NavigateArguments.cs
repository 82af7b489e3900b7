using System;
using System.ComponentModel;

namespace Brivono.RCPlus.UI
{
    /// <summary>
    /// How a navigation moves through the history: a new address, or a step back or forward.
    /// </summary>
    public enum NavigateDirection
    {
        New,
        Forward,
        Backward,
    }

    public class NavigateArguments
    {
        public NavigateUrl Url { get; private set; }
        public NavigateDirection Direction { get; private set; }

        public NavigateArguments(NavigateUrl url, NavigateDirection direction)
        {
            Url = url;
            Direction = direction;
        }
    }

    /// <summary>
    /// Raised by a page before it navigates itself; a handler that routes the address elsewhere
    /// sets Cancel.
    /// </summary>
    public class NavigateRequiredEventArgs : CancelEventArgs
    {
        public NavigateUrl Url { get; private set; }

        public NavigateRequiredEventArgs(NavigateUrl url)
        {
            Url = url;
        }
    }

    /// <summary>
    /// Raised by a page once it shows the address in Arguments.
    /// </summary>
    public class NavigatedEventArgs : EventArgs
    {
        public NavigateArguments Arguments { get; private set; }

        public NavigatedEventArgs(NavigateArguments arguments)
        {
            Arguments = arguments;
        }
    }
}
