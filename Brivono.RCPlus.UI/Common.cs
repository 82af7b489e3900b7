using System;
using System.Collections.Generic;
using System.Xml;
using System.Windows.Forms;
using Brivono.Utils;

namespace Brivono.RCPlus.UI
{
    /// <summary>
    /// One entry of the site's navigation menu.
    /// </summary>
    public class CategoryItem : WebsiteCategory
    {
        public int Id { get; private set; }
        public string Name { get; private set; }
        public string DisplayName { get; private set; }
        public Uri Url { get; private set; }

        public CategoryItem(int id, string name, string displayName, Uri url)
        {
            Id = id;
            Name = name;
            DisplayName = displayName;
            Url = url;
        }

        /// <summary>
        /// Extract Navigation Menu to CategoryItem[]
        /// <example>
        /// var menuItems = CategoryItem.FromXml(strNavMenu, baseUrl);
        /// <br/>
        /// strNavMenu: &lt;button&gt;
        ///                 &lt;category id="0" name="home" url="/"&gt;首页&lt;/category&gt;
        ///                 &lt;category id="1" name="news" url="/channel1.html"&gt;新闻中心&lt;/category&gt;
        ///                 &lt;category id="2" name="player" url="/channel2.html"&gt;天下妖魔&lt;/category&gt;
        ///                 &lt;category id="3" name="equipment" url="/channel3.html"&gt;装备商城&lt;/category&gt;
        ///                 &lt;category id="4" name="rcgame" url="/channel4.html"&gt;业余生活&lt;/category&gt;
        ///                 &lt;category id="5" name="rcupdate" url="/channel5.html"&gt;RC最新&lt;/category&gt;
        ///                 &lt;category id="6" name="rcmember" url="/channel6.html"&gt;个人中心&lt;/category&gt;
        ///                 &lt;category id="7" name="tech" url="/channel7.html"&gt;天眼卫士&lt;/category&gt;
        ///             &lt;/button&gt;
        /// <br/>
        /// Each url is resolved against baseUrl; the element text becomes the display name.
        /// </example>
        /// </summary>
        public static CategoryItem[] FromXml(string buttonXml, Uri baseUrl)
        {
            XmlDocument xmlDoc = new XmlDocument();
            try
            {
                xmlDoc.LoadXml(buttonXml);
            }
            catch (Exception)
            {
                // Unparseable XML returns null rather than an empty array.
                return null;
            }

            // Only direct "category" children of the root are read, and the root's name is not
            // checked.
            XmlElement elemRoot = xmlDoc.DocumentElement;

            List<CategoryItem> itemList = new List<CategoryItem>();
            foreach (XmlElement elemCategory in elemRoot.SelectNodes("category"))
            {
                string strId = elemCategory.GetAttribute("id");
                string categoryName = elemCategory.GetAttribute("name");
                int categoryId;
                // A missing or non-numeric id gives 0.
                int.TryParse(strId, out categoryId);

                // The url attribute is URL-decoded and then resolved against baseUrl. A path with
                // a leading slash resolves from the base's root, and a relative path resolves from
                // the base's folder.
                var strUrl = System.Web.HttpUtility.UrlDecode(elemCategory.GetAttribute("url"));
                string displayName = elemCategory.InnerText;

                var url = new Uri(baseUrl, strUrl);

                itemList.Add(new CategoryItem(categoryId, categoryName, displayName, url));
            }
            return itemList.ToArray();
        }
    }

    /// <summary>
    /// Title and address of a web link, with a checked flag.
    /// </summary>
    public class WebUrlItem
    {
        public string Title { get; private set; }

        public Uri Url { get; private set; }

        public bool Checked { get; private set; }

        public WebUrlItem(string title, Uri url, bool isChecked)
        {
            Title = title;
            Url = url;
            Checked = isChecked;
        }
    }
}
