/*
 * Loads an image URL in the browser and paints the first element of the page body into a Bitmap
 * through the MSHTML draw-to-device-context interface. The protected GetImage is the callback run
 * on the browser thread; the public overload passes it to Request and throws when no Bitmap comes
 * back.
 */
using System;
using System.Runtime.InteropServices;
using System.Web;
using System.Windows.Forms;
using Brivono.Utils;
using System.Drawing;

namespace Brivono.RCPlus.UI
{
    public class ImageRequest : BrowserRequest
    {
        /// <summary>
        /// Declared by its interface GUID so the img DOM object can be cast to it; the method order
        /// must follow the COM vtable.
        /// </summary>
        [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Guid("3050F669-98B5-11CF-BB82-00AA00BDCE0B")]
        private interface IHTMLElementRenderFixed
        {
            void DrawToDC(IntPtr hdc);
            void SetDocumentPrinter(string bstrPrinterName, IntPtr hdc);
        }

        protected object GetImage(WebBrowser browser)
        {
            var content = browser.Document.Body.FirstChild;
            var renderer = (IHTMLElementRenderFixed)(mshtml.IHTMLImgElement)content.DomElement;
            // The bitmap takes the element's laid-out size, so a 120 by 40 image gives a 120 by 40
            // bitmap.
            var bitmap = new Bitmap(content.OffsetRectangle.Width, content.OffsetRectangle.Height);
            using (var graphics = Graphics.FromImage(bitmap))
            {
                var hdc = graphics.GetHdc();
                try
                {
                    renderer.DrawToDC(hdc);
                }
                finally
                {
                    // The device context is released even if drawing throws, and before the
                    // Graphics object is disposed.
                    graphics.ReleaseHdc(hdc);
                }
            }
            return bitmap;
        }

        public Bitmap GetImage(Uri url, int timeout = 10000)
        {
            var img = Request(GetImage, url, null, null, timeout) as Bitmap;
            if (img == null)
            {
                throw new Exception("Failed to get image data.");
            }
            return img;
        }
    }
}
