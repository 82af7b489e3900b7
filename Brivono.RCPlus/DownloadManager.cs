/*
 * Keeps the local catalogue of downloaded resource packages, which are .rcx files named by package
 * id, along with the download jobs that produce them. Packages are loaded lazily into dicPackages
 * on the first access of Packages or PackageKeys. ReloadPackages reads packages.xml, rebuilds it
 * from disk if that fails, then imports files dropped into the auto-add folder. AddPackageFile is
 * the single import path: it extracts to a temp folder, validates the PACKAGE metadata and id,
 * places the .rcx in the download folder, and swaps the temp folder in as the package cache.
 * RefreshPackageXml reconciles the dictionary with the files on disk and rewrites the index, and a
 * successful download job triggers it through FireDownloadCompleted. The singleton and both
 * dictionaries have no locking, so concurrent calls are not synchronised.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Reflection;
using System.Xml;
using Common.Logging;

namespace Brivono.RCPlus
{
    public class DownloadManager
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private static DownloadManager instance = null;

        public static DownloadManager Default
        {
            get
            {
                // The instance is created on first access without a lock, so two threads racing
                // here could each build one.
                if (instance == null)
                { instance = new DownloadManager(); }
                return instance;
            }
        }
        /// <summary>
        /// 当有新的下载任务开始排队时触发此事件。
        /// </summary>
        public event EventHandler<DownloadJobEventArgs> NewJob;
        /// <summary>
        /// 当任意一个下载任务的进度发生改变时触发此事件。
        /// </summary>
        public event EventHandler<DownloadJobProgressChangedEventArgs> DownloadProgressChanged;
        /// <summary>
        /// 当任意一个下载任务完成时触发此事件。
        /// </summary>
        public event EventHandler<DownloadJobCompletedEventArgs> DownloadCompleted;
        /// <summary>
        /// 当本地代理的文件列表变更时触发此事件。
        /// </summary>
        public event EventHandler PackageListChanged;
        /// <summary>
        /// Used both to select package elements when reading and to create them when writing. An
        /// index written under another namespace would load with no packages.
        /// </summary>
        const string NamespaceURI = "http://schemas.rcplus.example/2014";

        const string KEY_INDEXFILE = "packages.xml";
        /// <summary>
        /// 已下载的资源文件
        /// </summary>
        private readonly Dictionary<Guid, ResourcePackage> dicPackages = new Dictionary<Guid, ResourcePackage>();
        /// <summary>
        /// Holds at most one active job per package id; CreateJob adds entries and
        /// FireDownloadCompleted removes them.
        /// </summary>
        private readonly Dictionary<Guid, DownloadJob> dicJobs = new Dictionary<Guid, DownloadJob>();
        private readonly string downloadIndexFile = Path.Combine(GlobalSettings.Default.DownloadPath, KEY_INDEXFILE);
        private readonly string DownloadPath = GlobalSettings.Default.DownloadPath;
        private readonly string ResourceCachePath = GlobalSettings.Default.ResourceCachePath;
        /// <summary>
        /// Set to true only at the very end of ReloadPackages, so if reloading throws, the next
        /// access of Packages or PackageKeys tries again.
        /// </summary>
        private volatile bool packagesLoaded = false;
        #region Ctor

        private DownloadManager()
        {
            packagesLoaded = false;
        }
        #endregion
        /// <summary>
        /// 获取数据包文件名。此文件名可能在磁盘上并不存在。
        /// </summary>
        /// <param name="packageId"></param>
        /// <returns></returns>
        public string GetPackageFileName(Guid packageId)
        {
            // The id is formatted with "N", 32 hex digits and no hyphens, so RefreshPackageXml can
            // parse the file name back into a Guid.
            return Path.Combine(DownloadPath, packageId.ToString("N").ToLower() + ".rcx");
        }

        public string GetPackageCachePath(Guid packageId)
        {
            return Path.Combine(ResourceCachePath, packageId.ToString("N").ToLower());
        }

        /// <summary>
        /// Deletes the .rcx, its extracted cache folder and the dictionary entry, but does not
        /// rewrite packages.xml; callers that need the index updated call Save afterwards.
        /// </summary>
        public void RemovePackage(Guid packageId)
        {
            string fileName = GetPackageFileName(packageId);
            if (File.Exists(fileName))
            {
                File.Delete(fileName);
            }
            string cachePath = GetPackageCachePath(packageId);
            if (Directory.Exists(cachePath))
            {
                Directory.Delete(cachePath, true);
            }

            if (dicPackages.ContainsKey(packageId))
            { dicPackages.Remove(packageId); }
        }

        /// <summary>
        /// 刷新数据包索引文件。如果数据包已经过时或被删除则更新索引。
        /// </summary>
        /// <param name="forceSave">如果设置为 true，则无论数据包是否有变动都强制更新索引文件。</param>
        public void RefreshPackageXml(bool forceSave = false)
        {
            bool changed = false;
            // Missing entries are collected first because removing keys from dicPackages while
            // enumerating its Keys would throw InvalidOperationException.
            List<Guid> deleted = new List<Guid>();
            foreach (Guid key in dicPackages.Keys)
            {
                if (!File.Exists(GetPackageFileName(key)))
                {
                    deleted.Add(key);
                }
            }

            foreach (Guid key in deleted)
            {
                RemovePackage(key);
                changed = true;
            }

            foreach (string fileName in Directory.GetFiles(DownloadPath, "*.rcx"))
            {
                Guid packageId;
                // Only .rcx files whose names parse as a Guid are considered; any other file in
                // the download folder is ignored.
                if (Guid.TryParse(Path.GetFileNameWithoutExtension(fileName), out packageId))
                {
                    if (dicPackages.ContainsKey(packageId))
                    {
                        ResourcePackage package = dicPackages[packageId];

                        FileInfo info = new FileInfo(fileName);
                        // An indexed file is treated as unchanged when its length matches exactly
                        // and its write time is within 2 seconds. For example, a stored 12:00:00
                        // against a file time of 12:00:01.5 is skipped, while 12:00:03 is
                        // re-imported.
                        if (package.DataLength == (int)info.Length
                            && Math.Abs(package.Timestamp.Subtract(info.LastWriteTime).TotalSeconds) < 2)
                        {
                            continue;
                        }
                    }
                    try
                    {
                        // The file already sits at its final name, so AddPackageFile neither moves
                        // nor copies it here; it re-extracts and replaces the cache folder.
                        ResourcePackage package = AddPackageFile(packageId, fileName, true);
                        if (dicPackages.ContainsKey(package.Resource.Id))
                        {
                            dicPackages[package.Resource.Id] = package;
                        }
                        else
                        {
                            dicPackages.Add(package.Resource.Id, package);
                        }
                        changed = true;
                    }
                    catch (Exception ex)
                    {
                        // A file that fails to import is deleted from disk along with its cache,
                        // not merely skipped.
                        RemovePackage(packageId);
                        log.Error(ex);
                    }
                }
            }

            if (changed || forceSave)
            {
                Save();
            }
            // forceSave rewrites the index without raising PackageListChanged; the event fires
            // only when entries were actually added, replaced or removed.
            if (changed && PackageListChanged != null)
            {
                PackageListChanged(this, EventArgs.Empty);
            }
        }

        private void Save()
        {
            WriteXml(downloadIndexFile);
        }

        /// <summary>
        /// 查询指定的数据包是否已经下载并可供使用
        /// </summary>
        /// <param name="packageId"></param>
        /// <param name="checkFileExists"></param>
        /// <returns></returns>
        public bool IsDownloaded(Guid packageId, bool checkFileExists = true)
        {
            // Reading Packages may trigger the lazy load. Passing checkFileExists as false
            // consults only the in-memory index.
            if (!Packages.ContainsKey(packageId))
            { return false; }
            return !checkFileExists || File.Exists(Path.Combine(DownloadPath, packageId.ToString("N").ToLower() + ".rcx"));
        }

        /// <summary>
        /// 读取指定的资源文件。
        /// </summary>
        /// <param name="packageId"></param>
        /// <returns>如果读取成功则返回资源实例，否则返回null。</returns>
        public ResourcePackage GetResource(Guid packageId)
        {
            // Reconciles a single entry. A file on disk that is not indexed is imported and saved,
            // and if the import fails the file is deleted. An indexed entry whose file is gone is
            // removed and saved. An already indexed file is returned without checking its length
            // or time.
            string packageFileName = GetPackageFileName(packageId);
            if (File.Exists(packageFileName))
            {
                if (!Packages.ContainsKey(packageId))
                {
                    try
                    {
                        var resource = AddPackageFile(packageId, packageFileName, true);
                        dicPackages.Add(resource.Resource.Id, resource);
                        Save();
                    }
                    catch (Exception)
                    {
                        RemovePackage(packageId);
                    }
                }
            }
            else if (Packages.ContainsKey(packageId))
            {
                RemovePackage(packageId);
                Save();
            }
            if (Packages.ContainsKey(packageId))
            { return Packages[packageId]; }
            return null;
        }

        /// <summary>
        /// 获取本地存储内容声音数据。
        /// </summary>
        /// <param name="packageId"></param>
        /// <returns></returns>
        public SoundData GetResourceData(Guid packageId)
        {
            // A null from GetResource becomes KeyNotFoundException, so callers never receive null
            // here.
            ResourcePackage package = GetResource(packageId);
            if (package == null)
            { throw new KeyNotFoundException("未找到指定的资源。"); }
            return package.GetSoundData();
        }

        /// <summary>
        /// 获取指定资源的授权数据。
        /// </summary>
        /// <param name="packageId"></param>
        /// <returns></returns>
        public byte[] GetLicenseData(Guid packageId)
        {
            ResourcePackage package = GetResource(packageId);
            if (package == null)
            { throw new KeyNotFoundException("未找到指定的资源。"); }
            return package.GetSoundLicense();
        }

        /// <summary>
        /// 获取指定资源的试听地址。
        /// </summary>
        /// <param name="packageId"></param>
        /// <returns></returns>
        public string GetPreviewUrl(Guid packageId)
        {
            if (GetResource(packageId) == null)
            { throw new KeyNotFoundException("未找到指定的资源。"); }
            // Returns a local file path inside the package cache folder, or null when the package
            // has no extracted preview file.
            string file = Path.Combine(ResourceCachePath, packageId.ToString("N").ToLower(), AudioResource.KEY_PREVIEW);
            if (File.Exists(file))
                return file;
            return null;
        }

        public ResourcePackage AddPackageFile(Guid packageId, string fileName, bool moveIt)
        {
            // Extracted beside the downloads first; the installed cache is replaced only once the file is valid.
            string temp = Path.Combine(GlobalSettings.Default.DownloadTempPath, packageId.ToString("N").ToLower());
            // The temp folder is emptied first so leftovers from an earlier failed import cannot
            // mix with this extraction.
            if (Directory.Exists(temp))
            {
                Directory.Delete(temp, true);
            }
            Directory.CreateDirectory(temp);
            try
            {
                ResourcePackage.Extract(fileName, temp);
            }
            catch (Exception ex)
            {
                throw new Exception("下载的文件格式不正确。", ex);
            }
            string metaData = Path.Combine(temp, Resource.KEY_PACKAGE);
            if (!File.Exists(metaData))
            {
                throw new System.FormatException("PACKAGE 描述文件不存在。");
            }
            // Length and write time are captured before any move, and the hash covers the whole
            // .rcx, so the index records the file exactly as imported.
            FileInfo info = new FileInfo(fileName);
            
            ResourcePackage package = null;
            LocalPackageStore store = null;
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(metaData);
                var hash = CommonMethods.ComputeHash(File.ReadAllBytes(fileName));
                // The store points at the temp folder until the folder is moved into place, after
                // which BasePath is updated to the cache path.
                store = new LocalPackageStore(temp, (int)info.Length, hash, info.LastWriteTime);
                package = ResourcePackage.FromXml(store, doc);
            }
            catch (Exception ex)
            {
                throw new Exception("下载的文件格式不正确。", ex);
            }
            // On a failed check the source file stays where it was and the temp folder is left
            // behind; the next import of the same id clears it.
            if (package.Resource.Id != packageId)
            {
                throw new System.FormatException("下载的数据包ID不正确。");
            }
            string newFileName = Default.GetPackageFileName(packageId);
            // The names are compared case-insensitively, so files already at their final name are
            // neither moved nor copied.
            if (!string.Equals(fileName, newFileName, StringComparison.OrdinalIgnoreCase))
            {
                try
                {
                    // moveIt removes the source after replacing any existing target; otherwise the
                    // source is kept and the target is overwritten by the copy.
                    if (moveIt)
                    {
                        if (File.Exists(newFileName))
                        { File.Delete(newFileName); }
                        info.MoveTo(newFileName);
                    }
                    else
                    {
                        info.CopyTo(newFileName, true);
                    }
                }
                catch (Exception ex)
                {
                    throw new Exception("添加到本地数据库时出错。", ex);
                }
            }
            string cachePath = this.GetPackageCachePath(packageId);
            // The old cache is deleted before the move because Directory.Move fails when the
            // destination already exists; it also fails if the temp and cache paths lie on
            // different volumes.
            if (Directory.Exists(cachePath))
            {
                Directory.Delete(cachePath, true);
            }
            Directory.Move(temp, cachePath);
            store.BasePath = cachePath;

            // The package is not added to dicPackages here; every caller inserts or replaces the
            // entry itself.
            return package;
        }

        /// <summary>
        /// 重新加载数据包
        /// </summary>
        public void ReloadPackages()
        {
            try
            {
                // The dictionary is cleared before reading, so any entries FromXml adds before
                // failing remain, and RefreshPackageXml then reconciles them against the files on
                // disk.
                dicPackages.Clear();

                FromXml(downloadIndexFile);
            }
            catch (Exception e)
            {
                log.Error("读取packages.xml失败，尝试重建该文件。", e);
                RefreshPackageXml(true);
            }

            // None of the methods called here read Packages or PackageKeys, which keeps the lazy
            // load from re-entering itself.
            AutomaticallyAdd();

            packagesLoaded = true;
        }

        internal IDictionary<Guid, ResourcePackage> Packages
        {
            get
            {
                if (!packagesLoaded)
                {
                    ReloadPackages();
                }
                // Returns the live dictionary, not a copy, so callers see and can alter the
                // manager's state directly.
                return dicPackages;
            }
        }

        public ICollection<Guid> PackageKeys
        {
            get
            {
                if (!packagesLoaded)
                {
                    ReloadPackages();
                }
                // The KeyCollection is a live view, so enumerating it while packages are added or
                // removed throws.
                return dicPackages.Keys;
            }
        }

        private void AutomaticallyAdd()
        {
            string extPath = GlobalSettings.Default.AutomaticallyAddPath;
            string wrongpath = Path.Combine(extPath, "Not Added");
            if (!Directory.Exists(wrongpath))
            {
                Directory.CreateDirectory(wrongpath);
            }
            bool hasAdd = false;
            bool userChanged = false;
            // Only files at the top level are scanned, so the Not Added subfolder is never
            // re-read.
            foreach (string file in Directory.GetFiles(extPath))
            {
                string anExt = Path.GetExtension(file);
                try
                {
                    // Anything that is not .rcx, has an unreadable zip comment or fails to import
                    // lands in the outer catch and is moved aside.
                    if (anExt == null || anExt.ToLower() != ".rcx")
                        throw new NotSupportedException();

                    Guid id;
                    string type;
                    int revision;
                    DateTime timestamp;
                    // The id comes from the zip comment, and AddPackageFile then checks it against
                    // the id in the package metadata.
                    ResourcePackage.ParseZipComment(file, out id, out type, out revision, out timestamp);
                    try
                    {
                        ResourcePackage package = AddPackageFile(id, file, true);
                        if (dicPackages.ContainsKey(package.Resource.Id))
                        {
                            dicPackages[package.Resource.Id] = package;
                        }
                        else
                        {
                            dicPackages.Add(package.Resource.Id, package);
                        }
                        hasAdd = true;
                    }
                    catch (Exception ex)
                    {
                        throw ex;
                    }
                    //加入默认账户的收藏
                    if (LocalUserManager.Default.CurrentUser != null && !LocalUserManager.Default.CurrentUser.Resources.Contains(id))
                    {
                        LocalUserManager.Default.CurrentUser.Resources.Add(id);
                        userChanged = true;
                    }
                }
                catch
                {
                    //移到其他路径，防止再次添加失败
                    try
                    {
                        // If the move fails, for example because a file of that name already sits
                        // in Not Added, the file stays and is tried again on the next reload.
                        File.Move(file, Path.Combine(wrongpath, Path.GetFileName(file)));
                    }
                    catch
                    {
                    }
                }


            }
            if (hasAdd)
            {
                Save();
            }
            // User data is saved separately, and a failure there is only logged, so the package
            // import still stands.
            if (userChanged)
            {
                try
                {
                    LocalUserManager.Default.SaveUserData();
                }
                catch (Exception ex)
                {
                    log.Error("Failed to save the user's collection.", ex);
                }
            }

        }

        /// <summary>
        /// 创建并开始一个新的下载任务。此方法是否马上开始下载取决于是否有其他下载项目正在执行。
        /// </summary>
        /// <param name="packageId"></param>
        /// <param name="title"></param>
        /// <param name="url"></param>
        /// <param name="cookie"></param>
        /// <param name="userAgent">指定 HTTP 请求使用的用户代理（User Agent）。</param>
        /// <returns></returns>
        public DownloadJob CreateJob(Guid packageId, string title, Uri url, string cookie, string userAgent)
        {
            // A second request for the same package returns the running job, ignoring the new
            // title, URL, cookie and user agent.
            if (dicJobs.ContainsKey(packageId))
            {
                return dicJobs[packageId];
            }
            DownloadJob job = new DownloadJob(this, packageId, title, url, cookie, userAgent);
            dicJobs.Add(packageId, job);

            // NewJob is raised before Start, so handlers see the job before it begins running.
            if (NewJob != null)
            {
                NewJob(this, new DownloadJobEventArgs(job));
            }
            job.Start();

            return job;
        }

        public void CancelJob(Guid packageId)
        {
            if (!dicJobs.ContainsKey(packageId))
            { return; }
            dicJobs[packageId].Cancel();
        }

        internal void FireDownloadCompleted(DownloadJob job, AsyncCompletedEventArgs e)
        {
            Guid packageId = job.PackageId;
            // Only a successful, uncancelled download refreshes the index, which imports the new
            // .rcx; the following Save then rewrites the index unconditionally.
            if (!e.Cancelled && e.Error == null)
            {
                RefreshPackageXml();
                Save();
            }
            // The job is removed and disposed before DownloadCompleted is raised, so a handler
            // that calls CreateJob for the same id gets a fresh job.
            if (dicJobs.ContainsKey(packageId))
            {
                dicJobs.Remove(packageId);
            }
            job.Dispose();
            job = null;
            if (DownloadCompleted != null)
            {
                DownloadCompleted(this, new DownloadJobCompletedEventArgs(packageId, e.Error, e.Cancelled, e.UserState));
            }
        }

        internal void FireDownloadProgressChanged(DownloadJob job, DownloadProgressChangedEventArgs e)
        {
            // Progress values are passed through unchanged, tagged with the job's package id.
            if (DownloadProgressChanged != null)
            {
                DownloadProgressChanged(this, new DownloadJobProgressChangedEventArgs(job.PackageId, e.TotalBytesToReceive, e.BytesReceived, e.ProgressPercentage, e.UserState));
            }
        }

        protected void FromXml(string fileName)
        {
            if (fileName == null)
            {
                throw new ArgumentNullException("fileName", "");
            }
            // Any exception thrown from here on reaches ReloadPackages, which then rebuilds the
            // index from the files on disk.
            if (string.IsNullOrWhiteSpace(fileName))
            {
                throw new ArgumentException("文件名无效。", "fileName");
            }
            if (!File.Exists(fileName))
            {
                throw new FileNotFoundException("未找到指定的数据文件。", fileName);
            }

            string basePath = Path.GetDirectoryName(Path.GetFullPath(fileName));

            XmlDocument doc = new XmlDocument();
            XmlNamespaceManager nsMgr = new XmlNamespaceManager(doc.NameTable);
            nsMgr.AddNamespace("m", NamespaceURI);

            log.DebugFormat("载入 {0} ...", fileName);
            try
            {
                doc.Load(fileName);
            }
            catch (Exception ex)
            {
                log.ErrorFormat("载入 {0} 失败：" + ex.Message, fileName);
                throw new Exception("载入资源文件失败：" + ex.Message);
            }
            
            XmlElement root = doc.DocumentElement;

            if (root == null || root.Name != "packages")
            {
                throw new Exception("资源文件格式不正确。");
            }
            // The root must be named packages and carry version "1.0"; anything else is rejected.
            if (root.GetAttribute("version") != "1.0")
            {
                throw new FormatException("资源文件版本不正确。");
            }
            
            foreach (XmlElement packageNode in root.SelectNodes("m:package", nsMgr))
            {
                int length;
                if (!int.TryParse(packageNode.GetAttribute("length"), out length))
                {
                    // A missing or non-numeric length becomes -1, which never matches a real file
                    // length, so RefreshPackageXml re-imports that package.
                    length = -1;
                }

                byte[] hash = CommonMethods.HashStringToBytes(packageNode.GetAttribute("sha1"));

                DateTime timestamp;
                if (!DateTime.TryParse(packageNode.GetAttribute("timestamp"), out timestamp))
                {
                    // An unparsable timestamp defaults to 1 January 1970, which likewise fails the
                    // 2-second check in RefreshPackageXml and forces a re-import.
                    timestamp = new DateTime(1970, 1, 1);
                }
                
                // The package id is only known after parsing, so the store starts at the cache
                // root and BasePath is narrowed to the id's subfolder afterwards.
                LocalPackageStore store = new LocalPackageStore(ResourceCachePath, length, hash, timestamp);
                ResourcePackage package = ResourcePackage.FromXml(store, packageNode, nsMgr);
                if (package != null)
                {
                    store.BasePath = Path.Combine(ResourceCachePath, package.Resource.IdString);
                    // A duplicate id in the index makes Add throw, which aborts the load and sends
                    // ReloadPackages into its rebuild path.
                    dicPackages.Add(package.Resource.Id, package);
                }
            }
        }

        protected virtual void WriteXml(string fileName)
        {
            string basePath = Path.GetDirectoryName(Path.GetFullPath(fileName));

            XmlDocument doc = new XmlDocument();

            XmlDeclaration decl = doc.CreateXmlDeclaration("1.0", "utf-8", null);

            doc.AppendChild(decl);

            // The root and every package element are created in NamespaceURI, which FromXml
            // requires when it selects m:package.
            XmlElement rootNode = doc.CreateElement("packages", NamespaceURI);
            rootNode.SetAttribute("version", "1.0");
            rootNode.SetAttribute("xmlns", rootNode.NamespaceURI);

            doc.AppendChild(rootNode);

            foreach (ResourcePackage package in dicPackages.Values)
            {
                if (package == null)
                { continue; }
                XmlElement node = rootNode.AppendChild(doc.CreateElement("package", rootNode.NamespaceURI)) as XmlElement;
                node.SetAttribute("length", package.DataLength.ToString());
                node.SetAttribute("sha1", package.HashString);
                // The sortable "s" format writes a value that DateTime.TryParse in FromXml reads
                // back.
                node.SetAttribute("timestamp", package.Timestamp.ToString("s"));
                using (var stream = File.OpenWrite(downloadIndexFile))
                {
                    package.ToXml(node, false);
                }
            }
            // The file is overwritten in full on every save, so it always mirrors the current
            // contents of dicPackages.
            doc.Save(fileName);
        }
    }
}
