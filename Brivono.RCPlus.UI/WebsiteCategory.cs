using System;

namespace Brivono.RCPlus.UI
{
    /// <summary>
    /// A category of the website's navigation menu, as MainPanel.Navigate(WebsiteCategory) takes
    /// it; CategoryItem (read from the page's menu XML) is the one implementation.
    /// </summary>
    public interface WebsiteCategory
    {
        int Id { get; }
        string Name { get; }
        string DisplayName { get; }
        Uri Url { get; }
    }
}
