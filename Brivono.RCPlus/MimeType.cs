/*
 * Maps file extensions to a MIME type and a display name, using one table built once in the static
 * constructor. Lookups by extension go through GetType. The two filter builders scan the same
 * table and select entries by MIME prefix. Their output is a "label|patterns|label|patterns"
 * filter string with an all-files entry appended. Adding an extension to the table makes it appear
 * both in lookups and in whichever filter matches its MIME prefix.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Brivono.RCPlus
{
    public class MimeType
    {
        /// <summary>
        /// Keys are extensions with their leading dot. Several extensions may share one MIME type,
        /// as .jpg, .jpeg, .jpe and .jfif do.
        /// </summary>
        private static readonly Dictionary<string, MimeType> dicTypes=null;

        static MimeType()
        {
            // The table ignores case, so ".PNG" and ".png" are the same key. Dictionary.Add throws
            // on a repeated key, so a duplicate line here makes the static constructor fail and
            // leaves the whole type unusable.
            dicTypes = new Dictionary<string, MimeType>(StringComparer.OrdinalIgnoreCase);
            dicTypes.Add(".rcx", new MimeType("application/vnd.rcx.audio", "RCPlus Audio"));
            dicTypes.Add(".zip", new MimeType("application/zip", "ZIP Archive"));
            dicTypes.Add(".bmp", new MimeType("image/bmp", "位图文件"));
            dicTypes.Add(".dib", new MimeType("image/bmp", "位图文件"));
            dicTypes.Add(".jpg", new MimeType("image/jpeg", "JPEG图像"));
            dicTypes.Add(".jpeg", new MimeType("image/jpeg", "JPEG图像"));
            dicTypes.Add(".jpe", new MimeType("image/jpeg", "JPEG图像"));
            dicTypes.Add(".jfif", new MimeType("image/jpeg", "JPEG图像"));
            dicTypes.Add(".gif", new MimeType("image/gif", "GIF"));
            dicTypes.Add(".tif", new MimeType("image/tiff", "TIFF"));
            dicTypes.Add(".tiff", new MimeType("image/tiff", "TIFF"));
            dicTypes.Add(".png", new MimeType("image/png", "PNG"));
            dicTypes.Add(".ico", new MimeType("image/x-icon", "ICON"));
            dicTypes.Add(".mp3", new MimeType("audio/mpeg", "mp3"));
            dicTypes.Add(".wav", new MimeType("audio/x-wav", "wav"));
            dicTypes.Add(".ra", new MimeType("audio/x-pn-realaudio", "ra"));
            dicTypes.Add(".ram", new MimeType("audio/x-pn-realaudio", "ram"));
            dicTypes.Add(".engine", new MimeType("application/vnd.rcx.rawengine", "RCPlus 音频"));
            dicTypes.Add(".brake", new MimeType("application/vnd.rcx.rawengine", "RCPlus 音频"));
            dicTypes.Add(".break", new MimeType("application/vnd.rcx.rawengine", "RCPlus 音频"));
            dicTypes.Add(".turbo", new MimeType("application/vnd.rcx.rawengine", "RCPlus 音频"));
            dicTypes.Add(".custom", new MimeType("application/vnd.rcx.rawengine", "RCPlus 音频"));
            dicTypes.Add(".bin", new MimeType("application/octet-stream", "Data file"));
            dicTypes.Add(".dat", new MimeType("application/octet-stream", "Data file"));
        }


        /// <summary>
        /// 内容区域类型。
        /// </summary>
        public string MIME { get; private set; }

        /// <summary>
        /// 内容区域名称。
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// 扩展名。
        /// </summary>
        public string Ext { get; private set; }

        /// <summary>
        /// 构造 MimeType 对象。
        /// </summary>
        /// <param name="mime">MIME。</param>
        /// <param name="name">名称。</param>
        public MimeType(string mime, string name)
        {
            this.Name = name;
            this.MIME = mime;
        }

        /// <summary>
        /// 返回名称。
        /// </summary>
        public override string ToString()
        {
            return this.Name;
        }

        /// <summary>
        /// 获得图片文件过滤器。
        /// </summary>
        public static string GetImageFileFilter()
        {
            StringBuilder sb = new StringBuilder();
            // Collects every extension whose MIME type starts with "image/" as a "*.ext" pattern.
            // A separator goes only before the second and later patterns, giving for example
            // "*.bmp;*.dib;*.jpg".
            foreach (var item in dicTypes)
            {
                if (item.Value.MIME.StartsWith("image/"))
                {
                    if (sb.Length > 0) sb.Append(";");
                    sb.Append("*" + item.Key);
                }
            }
            // If no entry matched, the pattern part is empty and the result starts "图片文件||所有文件".
            return string.Format("图片文件|{0}|所有文件|*.*",sb.ToString());
        }

        /// <summary>
        /// 获得音频文件过滤器。
        /// </summary>
        public static string GetAudioFileFilter()
        {
            StringBuilder sb = new StringBuilder();
            // Works like the image filter but selects "audio/" types. The .engine, .brake, .turbo
            // and similar entries use an application/ type, so they are not included here.
            foreach (var item in dicTypes)
            {
                if (item.Value.MIME.StartsWith("audio/"))
                {
                    if (sb.Length > 0) sb.Append(";");
                    sb.Append("*" + item.Key);
                }
            }
            return string.Format("音频文件|{0}|所有文件|*.*", sb.ToString());
        }



        /// <summary>
        /// 根据扩展名获取 MIME 类型。
        /// </summary>
        /// <param name="ext">扩展名（包含点字符）。</param>
        /// <returns>MimeType对象。</returns>
        public static MimeType GetType(string ext)
        {
            // The check runs before the dictionary lookup because ContainsKey throws
            // ArgumentNullException on a null key. Here, null or "" simply yields null.
            if (string.IsNullOrEmpty(ext))
            {
                return null;
            }
            // The extension must include its dot. "png" returns null, while ".png" or ".PNG"
            // returns the PNG entry.
            if (!dicTypes.ContainsKey(ext))
            {
                return null;
            }
            return dicTypes[ext];
        }
    }
}
