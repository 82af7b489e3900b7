/*
 * Builds a version-history HTML page from release records. ToHtml renders each history through
 * ToHtmlBody in the order given. It joins the fragments and puts them, with a localized title,
 * into a stored template.
 */
using System;
using System.Text;

namespace Brivono.RCPlus.UI
{
    public static class VersionHistoryHtml
    {
        private static string ToHtmlBody(VersionHistory history, bool showTitle = true)
        {
            // Dates use the current UI culture's long date pattern ("D"), so the published date
            // follows the user's display language.
            var dtFormatInfo = GlobalSettings.Default.CurrentUICulture.DateTimeFormat;
            var sbHtml = new StringBuilder();
            sbHtml.AppendLine("<div class=\"changelog\">");
            // With showTitle false only the change list is written; ToHtml always passes the
            // default true.
            if (showTitle)
            {
                sbHtml.AppendFormat("<h3><span>{0}</span> <span>{1}</span></h3>", SR.VersionHistory_Version + " " + history.Version, SR.VersionHistory_DatePublished + " " + history.Timestamp.ToString("D", dtFormatInfo));
                sbHtml.AppendLine();
            }
            sbHtml.AppendLine("<ul>");
            foreach (var log in history.Logs)
            {
                // A change type outside the four cases leaves both strings empty, giving an entry
                // with an empty class and label.
                var className = "";
                var typeText = "";
                switch (log.Type)
                {
                    case ChangeType.BugFixed:
                        className = "bugFixed";
                        typeText = SR.VersionHistory_LogType_BugFixed;
                        break;
                    case ChangeType.NewFeature:
                        className = "newFeature";
                        typeText = SR.VersionHistory_LogType_NewFeature;
                        break;
                    case ChangeType.Optimization:
                        className = "optimization";
                        typeText = SR.VersionHistory_LogType_Optimization;
                        break;
                    case ChangeType.NoData:
                        className = "nodata";
                        typeText = SR.VersionHistory_LogType_NoData;
                        break;
                }
                sbHtml.AppendLine("<li class=\"item\">");
                sbHtml.AppendFormat("<dt class=\"{0}\">{1}</dt>", className, typeText);
                sbHtml.AppendFormat("<dd>{0}</dd>", log.Description);
                sbHtml.AppendLine("</li>");
            }
            sbHtml.AppendLine("</ul>");
            sbHtml.AppendLine("</div>");

            return sbHtml.ToString();
        }

        /// <summary>
        /// Read once when the class is first used; the template must contain the &lt;%title%&gt;
        /// and &lt;%body%&gt; markers for the substitutions to take effect.
        /// </summary>
        private static string HTML_TEMPLATE = Resources2.HTML_VersionHistory;

        public static string ToHtml(params VersionHistory[] histories)
        {
            // With no histories the body stays empty and the page still gets its title.
            var content = "";
            foreach (var history in histories)
            {
                content += ToHtmlBody(history);
            }

            return HTML_TEMPLATE.Replace("<%title%>", SR.VersionHistory_Title).Replace("<%body%>", content);
        }
    }
}
