/*
 * Fetches resource package information from one fixed HTTP server and builds download and preview
 * URLs from a resource Guid. GetPreviewUrl and GetResource first ask DownloadManager.Default
 * whether the resource is already downloaded and use its local answer if so;
 * GetResourceFromServive always queries the server. A server query requests the package key
 * through FromUrl, which gathers the x-oss-meta- and x-amz-meta- response headers into a metadata
 * dictionary. ParseResource then turns that dictionary into a Resource wrapped in a
 * ResourcePackage. GetResourceContent downloads one named content item of a resource. One shared
 * instance is created on the first read of Default.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net;
using System.IO;

namespace Brivono.RCPlus
{
    /// <summary>
    /// 资源服务。
    /// </summary>
    public class ResourceService
    {
        /// <summary>
        /// RCP 服务器。
        /// </summary>
        protected const string URL = "https://downloads.example/";
        /// <summary>
        /// RCP 服务器的资源包名称前缀。
        /// </summary>
        protected const string PREFIX = "resource/";
        /// <summary>
        /// This prefix addresses a resource's preview and individual contents, while PREFIX
        /// addresses the package object whose headers carry its metadata.
        /// </summary>
        protected const string DATA_PREFIX = "resource.cache/";

        /// <summary>
        /// After FromUrl strips the storage header prefix, keys that still begin with "meta-" are
        /// copied into Resource.Metadata without it. For example, header "x-oss-meta-meta-color"
        /// becomes metadata key "meta-color" and then resource metadata key "color".
        /// </summary>
        public const string KEY_MetaPrefix = "meta-";
        
        /// <summary>
        /// 获取 ResourceService 的实例。
        /// </summary>
        public static ResourceService Default
        {
            get
            {
                // The instance is made on first access and then reused by every later call.
                if (instance == null)
                {
                    instance = new ResourceService();
                }
                return instance;
            }
        }

        /// <summary>
        /// 构造 ResourceService 对象。
        /// </summary>
        protected ResourceService()
        {
        }

        /// <summary>
        /// 根据资源 ID 生成资源包 ID。
        /// </summary>
        /// <param name="resourceId">资源 ID。</param>
        /// <returns>资源包 ID。</returns>
        public static string GetIdString(Guid resourceId)
        {
            // Format "N" gives the 32 hex digits with no hyphens or braces. ToLower keeps the key
            // lowercase, matching the lowercase form UserData.WriteXml uses for ids.
            return resourceId.ToString("N").ToLower();
        }

        /// <summary>
        /// 获取资源下载 URL。
        /// </summary>
        /// <param name="resourceId">资源 ID。</param>
        /// <returns>下载 URL。</returns>
        public static string GetDownloadUrl(Guid resourceId)
        {
            // The result is the server root, then "resource/", then the 32-digit id, with no
            // trailing slash or extension.
            return string.Format("{0}{1}{2}", URL, PREFIX, GetIdString(resourceId));
        }

        /// <summary>
        /// 获取资源预览 URL。
        /// </summary>
        /// <param name="resourceId">资源 ID。</param>
        /// <returns>预览 URL。</returns>
        public static string GetPreviewUrl(Guid resourceId)
        {
            // A downloaded resource is previewed from the local copy. Otherwise the server URL is
            // "<root>resource.cache/<id>/preview".
            if (DownloadManager.Default.IsDownloaded(resourceId, true))
            {
                return DownloadManager.Default.GetPreviewUrl(resourceId);
            }
            return string.Format("{0}{1}{2}/preview", URL, DATA_PREFIX, GetIdString(resourceId));
        }

        /// <summary>
        /// 获取指定资源信息。
        /// </summary>
        /// <param name="resourceId">资源 ID。</param>
        /// <exception cref="KeyNotFoundException"></exception>
        /// <exception cref="Exception"></exception>
        /// <returns>包含指定资源对象的资源包。</returns>
        public ResourcePackage GetResource(Guid resourceId)
        {
            // A locally downloaded package is returned without any network access. The server is
            // contacted only when DownloadManager does not report the resource as downloaded.
            if (DownloadManager.Default.IsDownloaded(resourceId, true))
            {
                return DownloadManager.Default.GetResource(resourceId);
            }
            Uri baseUri = new Uri(URL);
            // No progress handler is passed and downloadContent keeps its default of false, so
            // only the response headers are read. The package's metadata and size come from those
            // headers.
            StorageObject objPackage = FromUrl(baseUri, PREFIX + GetIdString(resourceId), null);
            // The header length, a long, is narrowed to int for the package store.
            return ParseResource(resourceId, (int)objPackage.Size, objPackage.Metadata);
        }

        /// <summary>
        /// 获取指定资源信息。
        /// </summary>
        /// <param name="resourceId">资源 ID。</param>
        /// <exception cref="KeyNotFoundException"></exception>
        /// <exception cref="Exception"></exception>
        /// <returns>包含指定资源对象的资源包。</returns>
        public ResourcePackage GetResourceFromServive(Guid resourceId)
        {
            // This skips the DownloadManager check and always reads the package headers from the
            // server, even when a local copy exists.
            Uri baseUri = new Uri(URL);
            StorageObject objPackage = FromUrl(baseUri, PREFIX + GetIdString(resourceId), null);
            return ParseResource(resourceId, (int)objPackage.Size, objPackage.Metadata);
        }

        /// <summary>
        /// Resolves keyName against baseUrl and returns a StorageObject carrying the headers, the
        /// storage metadata and, if requested, the body. A 404 response becomes
        /// KeyNotFoundException; any other WebException is wrapped in an Exception. If
        /// progressChanged is given, it is raised at most once per 300 ms while the body downloads.
        /// </summary>
        public StorageObject FromUrl(Uri baseUrl, string keyName, EventHandler<TransferProgressEventArgs> progressChanged, bool downloadContent = false)
        {
            StorageObject obj = null;
            HttpWebResponse wr = null;
            try
            {
                // Relative resolution appends keyName only when baseUrl ends with "/". Otherwise
                // the last path segment of the base is replaced.
                HttpWebRequest request = WebRequest.Create(new Uri(baseUrl, keyName)) as HttpWebRequest;
                wr = request.GetResponse() as HttpWebResponse;
                // The dictionary ignores case, so ParseResource's lookups such as "PackageHash"
                // still match header names the server sends in lowercase.
                IDictionary<string, string> metadata = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                string prefixAliOss = "x-oss-meta-";
                string prefixAwss3 = "x-amz-meta-";
                // Both Aliyun OSS and Amazon S3 user-metadata prefixes are accepted and stripped.
                // If both prefixes carry the same name, the second Add throws ArgumentException,
                // which propagates out of this method.
                foreach (string key in wr.Headers.Keys)
                {
                    if (key.StartsWith(prefixAliOss))
                    {
                        metadata.Add(key.Substring(prefixAliOss.Length), wr.Headers[key]);
                    }
                    else if (key.StartsWith(prefixAwss3))
                    {
                        metadata.Add(key.Substring(prefixAwss3.Length), wr.Headers[key]);
                    }
                }
                string mime = wr.ContentType;
                long contentLength = wr.ContentLength;
                // ETag values arrive quoted, for example "\"abc\"". Only the surrounding quote
                // characters are trimmed, so the stored hash is abc.
                string hash = wr.Headers["ETag"];
                if (hash != null)
                {
                    hash = hash.Trim(new char[] { '"', '\'' });
                }
                DateTime lastModified = wr.LastModified;
                byte[] datContent = null;
                if (downloadContent)
                {
                    using (MemoryStream ms = new MemoryStream())
                    {
                        using (Stream s = wr.GetResponseStream())
                        {
                            // The body is copied in 1 KB chunks into memory until Read returns 0.
                            // Environment.TickCount is int and the subtraction stays correct
                            // across its wraparound.
                            byte[] buffer = new byte[1024];
                            int tick = Environment.TickCount;
                            while (true)
                            {
                                int read = s.Read(buffer, 0, buffer.Length);
                                if (read < 1) break;
                                ms.Write(buffer, 0, read);
                                if ((Environment.TickCount - tick) >= 300)
                                {
                                    tick = Environment.TickCount;
                                    // Exceptions from the handler are ignored so a failing
                                    // subscriber does not abort the download. No report is raised
                                    // after the last chunk, so completion is signalled only by the
                                    // method returning.
                                    try
                                    {
                                        if (progressChanged != null)
                                        {
                                            progressChanged(this,
                                                new TransferProgressEventArgs(ms.Length, contentLength));
                                        }
                                    }
                                    catch (Exception) { }
                                }
                            }
                        }
                        ms.Flush();
                        datContent = ms.ToArray();
                    }
                }
                // The bucket name is left empty. The key is the relative keyName, not the full
                // URL.
                obj = new StorageObject("", keyName,
                    mime, contentLength, hash, lastModified);
                foreach (var item in metadata)
                {
                    obj.Metadata.Add(item.Key, item.Value);
                }
                obj.Data = datContent;
            }
            catch (WebException wex)
            {
                // When GetResponse itself threw, wr is still null and the error response is only
                // available on the exception. Storing it in wr lets the finally block close it.
                HttpWebResponse response = wr ?? wex.Response as HttpWebResponse;
                wr = response;
                if (response != null)
                {
                    switch (response.StatusCode)
                    {
                        // Only 404 is translated. Every other status, and failures with no
                        // response at all, fall through to the generic connection error below.
                        case HttpStatusCode.NotFound:
                            throw new KeyNotFoundException(string.Format("Can't found item '{0}'.", keyName));
                    }
                }
                throw new Exception("Can't connect to the RC+ server.", wex);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                // Closing releases the connection. This runs on success and on both error paths.
                if (wr != null)
                {
                    wr.Close();
                    wr = null;
                }
            }
            return obj;
        }

        /// <summary>
        /// 获取指定资源的内容。
        /// </summary>
        /// <param name="resourceId">资源 ID。</param>
        /// <param name="contentName">返回的内容名称。</param>
        public byte[] GetResourceContent(Guid resourceId, string contentName)
        {
            // Downloads "<root>resource.cache/<id>/<contentName>" in full as a byte array. A 404
            // becomes KeyNotFoundException naming the resource id; other web failures are wrapped
            // as a connection error.
            string resourceIdStr = GetIdString(resourceId);
            byte[] buffer = null;
            WebClient client = null;
            try
            {
                client = new WebClient();
                string url = string.Format("{0}{1}{2}/{3}", URL, DATA_PREFIX, resourceIdStr, contentName);
                buffer = client.DownloadData(url);
            }
            catch (WebException wex)
            {
                HttpWebResponse response = wex.Response as HttpWebResponse;
                if (response != null)
                {
                    switch (response.StatusCode)
                    {
                        case HttpStatusCode.NotFound:
                            throw new KeyNotFoundException(string.Format("Can't found item '{0}'.", resourceId));
                    }
                }
                throw new Exception("Can't connect to the RC+ server.", wex);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                client.Dispose();
            }

            return buffer;
        }

        /// <summary>
        /// 分析资源包信息。
        /// </summary>
        /// <param name="resourceId">资源 ID。</param>
        /// <param name="contentLength">资源包大小。</param>
        /// <param name="userMetadata">包含元数据的字典。</param>
        /// <returns>包含指定资源对象的资源包。</returns>
        protected ResourcePackage ParseResource(Guid resourceId, int contentLength,IDictionary<string,string> userMetadata)
        {
            Resource resource = null;
            // Every key read here must be present, or the indexer throws KeyNotFoundException. The
            // timestamps go through DateTime.Parse and are therefore read in the current thread
            // culture.
            string packageHash = userMetadata["PackageHash"];
            DateTime packageTimestamp = DateTime.Parse(userMetadata["PackageTimestamp"]);
            string resourceType = userMetadata["ResourceType"];
            // An audio package builds an AudioResource, whose constructor takes no type string;
            // any other type is passed to Resource as is. Both start with an empty content list.
            if (resourceType == AudioResource.PackageType)
            {
                // Name, publisher and description travel Base64-encoded in the headers and are
                // decoded as UTF-8. For example, "VGVzdA==" decodes to the bytes of "Test".
                resource = new AudioResource(Guid.Parse(userMetadata["ResourceId"]),
                    encoding.GetString(Convert.FromBase64String(userMetadata["ResourceName"])),
                    encoding.GetString(Convert.FromBase64String(userMetadata["ResourcePublisher"])),
                    int.Parse(userMetadata["ResourceRevision"]),
                    DateTime.Parse(userMetadata["ResourceTimestamp"]),
                    encoding.GetString(Convert.FromBase64String(userMetadata["ResourceDescription"])),
                    new ResourceContent[] { });
            }
            else
            {
                resource = new Resource(Guid.Parse(userMetadata["ResourceId"]),
                    encoding.GetString(Convert.FromBase64String(userMetadata["ResourceName"])),
                    userMetadata["ResourceType"],
                    encoding.GetString(Convert.FromBase64String(userMetadata["ResourcePublisher"])),
                    int.Parse(userMetadata["ResourceRevision"]),
                    DateTime.Parse(userMetadata["ResourceTimestamp"]),
                    encoding.GetString(Convert.FromBase64String(userMetadata["ResourceDescription"])),
                    new ResourceContent[] { });
            }
            // A later "meta-" key replaces the value of an earlier one with the same stripped
            // name, instead of throwing as Add would on a duplicate key.
            foreach (KeyValuePair<string,string> item in userMetadata)
            {
                if (item.Key!=null && item.Key.StartsWith(KEY_MetaPrefix))
                {
                    string key = item.Key.Substring(KEY_MetaPrefix.Length);
                    if (resource.Metadata.ContainsKey(key))
                    {
                        resource.Metadata[key] = item.Value;
                    }
                    else
                    {
                        resource.Metadata.Add(key, item.Value);
                    }
                }
            }
            // The package hash text is turned into bytes by CommonMethods.HashStringToBytes before
            // being handed to the store with the size and timestamp.
            return new ResourcePackage(new HttpPackageStore("", contentLength, CommonMethods.HashStringToBytes(packageHash), packageTimestamp), resource);
        }

        #region " 单实例 "

        private static ResourceService instance = null;
        /// <summary>
        /// UTF-8 is the encoding assumed for every Base64-decoded metadata field.
        /// </summary>
        protected static readonly Encoding encoding = Encoding.UTF8;
        #endregion

    }
}
