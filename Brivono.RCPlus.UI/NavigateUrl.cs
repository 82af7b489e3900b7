using System;

namespace Brivono.RCPlus.UI
{
    /// <summary>
    /// An address inside the program. Forms:
    /// <list type="bullet">
    /// <item>rcplus://device/&lt;model name&gt;/&lt;device id&gt; — DeviceNavigateUrl (the model
    /// name is escaped; an empty one selects the not-supported page);</item>
    /// <item>rcplus://system/home|settings|error — SystemNavigateUrl;</item>
    /// <item>rcplus://resource/ — ResourceNavigateUrl (the local resource library);</item>
    /// <item>http, https and about addresses (about:blank) — WebNavigateUrl.</item>
    /// </list>
    /// Parse gives null for null, empty, relative or malformed input, for other schemes and for an
    /// rcplus address of another form. Instances are compared by reference.
    /// </summary>
    public abstract class NavigateUrl
    {
        public const string Scheme = "rcplus";

        public static NavigateUrl Parse(string urlString)
        {
            Uri url;
            if (string.IsNullOrEmpty(urlString) || !Uri.TryCreate(urlString, UriKind.Absolute, out url))
            {
                return null;
            }
            return Parse(url);
        }

        public static NavigateUrl Parse(Uri url)
        {
            if (url == null || !url.IsAbsoluteUri)
            {
                return null;
            }
            switch (url.Scheme.ToLowerInvariant())
            {
                case "http":
                case "https":
                case "about":
                    return new WebNavigateUrl(url);
                case Scheme:
                    break;
                default:
                    return null;
            }

            var segments = url.AbsolutePath.Substring(1).Split('/');
            switch (url.Host.ToLowerInvariant())
            {
                case "device":
                    Guid deviceId;
                    if (segments.Length != 2 || !Guid.TryParse(Uri.UnescapeDataString(segments[1]), out deviceId))
                    {
                        return null;
                    }
                    return new DeviceNavigateUrl(Uri.UnescapeDataString(segments[0]), deviceId);
                case "system":
                    var module = segments.Length == 1 ? segments[0].ToLowerInvariant() : null;
                    switch (module)
                    {
                        case "home":
                        case "settings":
                        case "error":
                            return new SystemNavigateUrl(module);
                    }
                    return null;
                case "resource":
                    if (segments.Length != 1 || segments[0].Length > 0)
                    {
                        return null;
                    }
                    return new ResourceNavigateUrl();
            }
            return null;
        }
    }

    /// <summary>
    /// The page of one connected device; ModelName picks the page (e.g. "ess.vehicle.pro").
    /// </summary>
    public class DeviceNavigateUrl : NavigateUrl
    {
        public string ModelName { get; private set; }
        public Guid DeviceId { get; private set; }

        public DeviceNavigateUrl(DeviceEntry entry)
            : this(entry.Model == null ? "" : entry.Model.ModelName, entry.ISN)
        {
        }

        public DeviceNavigateUrl(string modelName, Guid deviceId)
        {
            ModelName = modelName ?? "";
            DeviceId = deviceId;
        }

        public override string ToString()
        {
            return Scheme + "://device/" + Uri.EscapeDataString(ModelName) + "/" + DeviceId.ToString("N");
        }
    }

    /// <summary>
    /// The local resource library.
    /// </summary>
    public class ResourceNavigateUrl : NavigateUrl
    {
        public override string ToString()
        {
            return Scheme + "://resource/";
        }
    }

    /// <summary>
    /// A page of the program itself: "home", "settings" or "error".
    /// </summary>
    public class SystemNavigateUrl : NavigateUrl
    {
        public string Module { get; private set; }

        public SystemNavigateUrl(string module)
        {
            Module = module;
        }

        public override string ToString()
        {
            return Scheme + "://system/" + Module;
        }
    }

    /// <summary>
    /// A web page.
    /// </summary>
    public class WebNavigateUrl : NavigateUrl
    {
        public Uri Uri { get; private set; }

        public WebNavigateUrl(Uri uri)
        {
            Uri = uri;
        }

        public override string ToString()
        {
            return Uri == null ? "" : Uri.ToString();
        }
    }
}
