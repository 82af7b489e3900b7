/*
 * Tests for resource packages. They cover reading and writing package zips, downloading through
 * DownloadManager from the shared StandInWebServer fixture, taking in files from the import
 * folder, reading package metadata through ResourceService, saving and loading user data, and
 * parsing zip comments. Packages come from the TestFiles builders, and AssertPackage checks every
 * field those builders write. The tests share the singletons DownloadManager.Default and
 * LocalUserManager.Default. They also share one data directory under DataPath, so each test uses
 * fresh Guids to keep its packages apart from the others.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Threading;
using ICSharpCode.SharpZipLib.Zip;
using Xunit;
using static Brivono.RCPlus.Tests.TestFiles;

namespace Brivono.RCPlus.Tests
{
    /// <summary>
    /// Tests in the same xUnit collection share one StandInWebServer instance and never run in
    /// parallel with each other, so the shared singletons are never touched concurrently.
    /// </summary>
    [CollectionDefinition("StandInWebServer")]
    public class StandInWebServerCollection : ICollectionFixture<StandInWebServer>
    {
    }

    [Collection("StandInWebServer")]
    public class PackageTests
    {
        /// <summary>
        /// A new directory name on every run, so leftover downloads, imports or user files from an
        /// earlier run can't affect the assertions.
        /// </summary>
        private static readonly string DataPath = Path.Combine(Path.GetTempPath(), "rcplus-data-" + Guid.NewGuid().ToString("N"));
        private readonly StandInWebServer server;

        /// <summary>
        /// A static constructor runs before the first instance is created, so the variable is set
        /// before any test body touches GlobalSettings.
        /// </summary>
        static PackageTests()
        {
            Environment.SetEnvironmentVariable(GlobalSettings.DataPathVariable, DataPath);
        }

        public PackageTests(StandInWebServer server)
        {
            this.server = server;
        }

        /// <summary>
        /// Checks everything the builder puts into a sound package: metadata, a 2x2 icon, the PCM
        /// data on the Custom track, and the settings and license entries. It is reused for
        /// packages read from a path, from bytes, from the download cache and from the import
        /// folder.
        /// </summary>
        private static void AssertPackage(ResourcePackage pkg, Guid id, string name)
        {
            Assert.Equal(id, pkg.Id);
            var res = (AudioResource)pkg.Resource;
            Assert.Equal(name, res.Name);
            Assert.Equal("Brivono 发布", res.Publisher);
            Assert.Equal(3, res.Revision);
            Assert.Equal("描述 text", res.Description);
            Assert.Equal(VehicleTypes.Car, res.ProductType);
            Assert.Equal(new[] { SoundComponentType.Custom }, res.ComponentTypes);
            Assert.Equal(new Size(2, 2), pkg.GetIconImage().Size);
            var sound = pkg.GetSoundData();
            Assert.Equal(id, sound.Id);
            Assert.Equal(name, sound.Name);
            Assert.Equal(Pcm, sound.Tracks[SoundComponentType.Custom].RawData);
            Assert.Equal(Settings, pkg.GetSoundSettings());
            Assert.Equal(License, pkg.GetSoundLicense());
        }

        [Fact]
        public void OpenPackageAndWriteItBack()
        {
            var id = Guid.NewGuid();
            var pkg = ResourcePackage.FromZip(Sound(id, "V8 引擎"));
            AssertPackage(pkg, id, "V8 引擎");
            // The builder's Custom track is the one the V1 (Care) and V2/V3 (Sound0) writers send.
            Assert.True(pkg.GetSoundData().Tracks.ContainsKey(SoundComponentType.Sound0));
            Assert.True(pkg.GetSoundData().Tracks.ContainsKey(SoundComponentType.Care));

            // Writes the package back out and reads it through both FromZip overloads, the path
            // one and the byte-array one, so a lossy write would fail either check.
            string copy = TempFile();
            pkg.WriteToZip(copy);
            AssertPackage(ResourcePackage.FromZip(copy), id, "V8 引擎");
            AssertPackage(ResourcePackage.FromZip(File.ReadAllBytes(copy)), id, "V8 引擎");
        }

        /// <summary>
        /// Starts a download of the package served for id and blocks for up to 20 seconds until its
        /// completion event arrives. The completion handler filters on PackageId because
        /// DownloadManager.Default is shared with every other test. The handlers are removed in
        /// finally, so they don't outlive this call even when the wait assertion fails.
        /// </summary>
        private static DownloadJobCompletedEventArgs Download(Guid id, List<DownloadJobProgressChangedEventArgs> progress)
        {
            DownloadJobCompletedEventArgs result = null;
            var done = new ManualResetEvent(false);
            // The list is locked in case progress events arrive on a thread other than the test's.
            EventHandler<DownloadJobProgressChangedEventArgs> onProgress = (s, e) => { lock (progress) progress.Add(e); };
            EventHandler<DownloadJobCompletedEventArgs> onCompleted = (s, e) => { if (e.PackageId == id) { result = e; done.Set(); } };
            DownloadManager.Default.DownloadProgressChanged += onProgress;
            DownloadManager.Default.DownloadCompleted += onCompleted;
            try
            {
                var job = DownloadManager.Default.CreateJob(id, "title", new Uri(ResourceService.GetDownloadUrl(id)), "a=b", "RCPlus-Test");
                job.Start();
                // result is assigned before done.Set(), so after a successful wait it is never
                // null.
                Assert.True(done.WaitOne(20000));
            }
            finally
            {
                DownloadManager.Default.DownloadProgressChanged -= onProgress;
                DownloadManager.Default.DownloadCompleted -= onCompleted;
            }
            return result;
        }

        [Fact]
        public void DownloadResource()
        {
            // Makes user 0 the current user, so the finished download can be recorded in
            // CurrentUser.Resources, which is checked below.
            LocalUserManager.Default.LoadUserData(0);
            var id = Guid.NewGuid();
            Sound(id, "Download", server.PathOf(ResourceService.GetDownloadUrl(id)));
            var progress = new List<DownloadJobProgressChangedEventArgs>();

            var result = Download(id, progress);

            Assert.Null(result.Error);
            Assert.False(result.Cancelled);
            // At least one progress event for this package reported received bytes.
            Assert.Contains(progress, p => p.PackageId == id && p.BytesReceived > 0);
            Assert.True(DownloadManager.Default.IsDownloaded(id));
            // A completed download leaves the package file, a "content" entry in its cache
            // directory, and an entry in packages.xml keyed by the id in "N" format.
            Assert.True(File.Exists(DownloadManager.Default.GetPackageFileName(id)));
            Assert.True(File.Exists(Path.Combine(DownloadManager.Default.GetPackageCachePath(id), "content")));
            Assert.Contains(id.ToString("N"), File.ReadAllText(Path.Combine(GlobalSettings.Default.DownloadPath, "packages.xml")));
            Assert.Contains(id, LocalUserManager.Default.CurrentUser.Resources);
            AssertPackage(DownloadManager.Default.GetResource(id), id, "Download");
            Assert.Equal(Pcm, DownloadManager.Default.GetResourceData(id).Tracks[SoundComponentType.Custom].RawData);
            Assert.Equal(License, DownloadManager.Default.GetLicenseData(id));

            // Removing the package undoes the download: it is no longer reported as downloaded,
            // and GetResource returns null for it.
            DownloadManager.Default.RemovePackage(id);
            Assert.False(DownloadManager.Default.IsDownloaded(id));
            Assert.Null(DownloadManager.Default.GetResource(id));
        }

        [Fact]
        public void DownloadCookieValueKeepsItsEqualsSigns()
        {
            var url = new Uri(ResourceService.GetDownloadUrl(Guid.NewGuid()));
            using (var job = new DownloadJob(DownloadManager.Default, Guid.NewGuid(), "title", url, "token=YWI=; a=b", "RCPlus-Test"))
            {
                // The cookie string is split into pairs at "; ", and each pair only at its first
                // '=', so a value that ends in '=' survives intact.
                Assert.Equal("YWI=", job.CookieContainer.GetCookies(url)["token"].Value);
                Assert.Equal("b", job.CookieContainer.GetCookies(url)["a"].Value);
            }
        }

        [Fact]
        public void DownloadWithWrongHashStoresNothing()
        {
            var id = Guid.NewGuid();
            string served = Sound(id, "Bad hash", server.PathOf(ResourceService.GetDownloadUrl(id)));
            // Overrides the served object's metadata with a PackageHash value that the download is
            // expected to reject.
            File.WriteAllText(served + ".meta.json", "{\"x-oss-meta-PackageHash\": \"" + new string('0', 40) + "\"}");

            var result = Download(id, new List<DownloadJobProgressChangedEventArgs>());

            // A rejected hash surfaces as a FormatException and leaves nothing behind: no package
            // file, no cache directory, no downloaded flag.
            Assert.IsType<FormatException>(result.Error);
            Assert.False(DownloadManager.Default.IsDownloaded(id));
            Assert.False(File.Exists(DownloadManager.Default.GetPackageFileName(id)));
            Assert.False(Directory.Exists(DownloadManager.Default.GetPackageCachePath(id)));
        }

        [Fact]
        public void ImportFolderIsAddedOnReload()
        {
            string import = GlobalSettings.Default.AutomaticallyAddPath;
            var id = Guid.NewGuid();
            Sound(id, "Imported", Path.Combine(import, id.ToString("N") + ".rcx"));
            // Three bytes are not a zip, so this file must be rejected rather than stop the
            // reload.
            File.WriteAllBytes(Path.Combine(import, "broken.rcx"), new byte[] { 1, 2, 3 });
            // A package written to a stream (entries with data descriptors, no sizes) is taken in too.
            var streamedId = Guid.NewGuid();
            File.WriteAllBytes(Path.Combine(import, "streamed.rcx"), Streamed(Sound(streamedId, "Streamed")));

            DownloadManager.Default.ReloadPackages();

            Assert.True(DownloadManager.Default.IsDownloaded(streamedId));
            Assert.True(DownloadManager.Default.IsDownloaded(id));
            AssertPackage(DownloadManager.Default.GetResource(id), id, "Imported");
            // Rejected files are moved into a "Not Added" subfolder. Directory.GetFiles does not
            // recurse, so an empty result means every top-level file was either taken in or moved.
            Assert.True(File.Exists(Path.Combine(import, "Not Added", "broken.rcx")));
            Assert.Empty(Directory.GetFiles(import));
        }

        [Fact]
        public void BadImportKeepsTheInstalledPackage()
        {
            string import = GlobalSettings.Default.AutomaticallyAddPath;
            var id = Guid.NewGuid();
            Sound(id, "Installed", Path.Combine(import, "installed.rcx"));
            DownloadManager.Default.ReloadPackages();
            Assert.True(DownloadManager.Default.IsDownloaded(id));

            // Same id in the comment, but no package.xml inside.
            using (var zip = new ZipOutputStream(File.Create(Path.Combine(import, "bad.rcx"))))
            {
                // The comment alone names the installed id, so the reload has to open the entries
                // to find that the package is unusable.
                zip.SetComment(ResourcePackage.FormatZipComment(id, AudioResource.PackageType, 4, DateTime.Now));
                zip.PutNextEntry(new ZipEntry("content"));
                zip.Write(new byte[] { 1 }, 0, 1);
            }
            DownloadManager.Default.ReloadPackages();

            // The bad file is set aside, and the package installed earlier still resolves with its
            // original name.
            Assert.True(File.Exists(Path.Combine(import, "Not Added", "bad.rcx")));
            Assert.True(DownloadManager.Default.IsDownloaded(id));
            AssertPackage(DownloadManager.Default.GetResource(id), id, "Installed");
        }

        [Fact]
        public void ResourceServiceReadsTheServer()
        {
            var id = Guid.NewGuid();
            string url = ResourceService.GetDownloadUrl(id);
            // The download URL is the service base plus "resource/" and the id in "N" format,
            // which is 32 hex digits with no hyphens.
            Assert.Equal("https://downloads.example/resource/" + id.ToString("N"), url);
            Sound(id, "Server 声音", server.PathOf(url));

            var pkg = ResourceService.Default.GetResource(id);
            var res = (AudioResource)pkg.Resource;
            Assert.Equal(id, res.Id);
            Assert.Equal("Server 声音", res.Name);
            Assert.Equal("Brivono 发布", res.Publisher);
            Assert.Equal("描述 text", res.Description);
            Assert.Equal(3, res.Revision);
            Assert.Equal(new DateTime(2020, 5, 6, 7, 8, 9), res.Timestamp);
            Assert.Equal(VehicleTypes.Car, res.ProductType);
            Assert.Equal(new[] { SoundComponentType.Custom }, res.ComponentTypes);
            // DataLength and Hash describe the stored object itself: its byte length, and
            // CommonMethods.ComputeHash over its bytes.
            Assert.Equal(new FileInfo(server.PathOf(url)).Length, pkg.DataLength);
            Assert.Equal(CommonMethods.ComputeHash(File.ReadAllBytes(server.PathOf(url))), pkg.Hash);
            Assert.Equal(new Size(2, 2), pkg.GetIconImage().Size);

            // GetResourceFromServive reads the same metadata as GetResource, so the builder's
            // revision of 3 shows up here too.
            Assert.Equal(3, ResourceService.Default.GetResourceFromServive(id).Resource.Revision);
            Assert.Equal(License, ResourceService.Default.GetResourceContent(id, "license"));
            // Preview content sits under "resource.cache/" plus the id, not under the download
            // path.
            Assert.Equal("https://downloads.example/resource.cache/" + id.ToString("N") + "/preview", ResourceService.GetPreviewUrl(id));
        }

        [Fact]
        public void ResourceServiceErrors()
        {
            var missing = Guid.NewGuid();
            // Unknown ids fail with KeyNotFoundException both for the metadata lookup and for a
            // content request.
            Assert.Throws<KeyNotFoundException>(() => ResourceService.Default.GetResourceFromServive(missing));
            Assert.Throws<KeyNotFoundException>(() => ResourceService.Default.GetResourceContent(missing, "icon"));
            // A stored object without the package metadata.
            var plain = Guid.NewGuid();
            File.WriteAllText(server.PathOf(ResourceService.GetDownloadUrl(plain)), "not a package");
            // An object that exists but carries no package metadata is also reported as not found.
            Assert.Throws<KeyNotFoundException>(() => ResourceService.Default.GetResourceFromServive(plain));
        }

        [Fact]
        public void UserDataRoundTrip()
        {
            // 5000000001 is above int.MaxValue (2147483647), so the id exercises storage of the
            // full long range.
            long userId = 5000000001L;
            var resourceId = Guid.NewGuid();
            LocalUserManager.Default.LoadUserData(userId);
            var user = LocalUserManager.Default.CurrentUser;
            Assert.Equal(userId, user.UserId);
            user.UserName = "tester";
            user.IsVIP = true;
            user.Resources.Add(resourceId);
            user.Settings["volume"] = "7";
            user.AmountRMB = 12.5f;
            LocalUserManager.Default.SaveUserData();

            // Switching to another user must not carry over the resources that were just added.
            LocalUserManager.Default.LoadUserData(1);
            Assert.Empty(LocalUserManager.Default.CurrentUser.Resources);
            LocalUserManager.Default.LoadUserData(userId);

            user = LocalUserManager.Default.CurrentUser;
            Assert.Equal(userId, user.UserId);
            Assert.Equal("tester", user.UserName);
            Assert.True(user.IsVIP);
            Assert.Equal(new[] { resourceId }, user.Resources);
            Assert.Equal("7", user.Settings["volume"]);
            Assert.Equal(12.5f, user.AmountRMB);

            // A file that cannot be read fails the load and is kept, not replaced by a blank user.
            string file = Path.Combine(GlobalSettings.Default.GetUserDataPath(userId), "UserData.xml");
            // Truncated XML that cannot be parsed.
            File.WriteAllText(file, "<userData");
            Assert.ThrowsAny<Exception>(() => LocalUserManager.Default.LoadUserData(userId));
            // Saving after the failed load must leave the unreadable file as it was, which the
            // next line checks.
            LocalUserManager.Default.SaveUserData();
            Assert.Equal("<userData", File.ReadAllText(file));
        }

        /// <summary>
        /// Reads back the id, package type, revision and timestamp that the builder writes into the
        /// zip comment.
        /// </summary>
        [Fact]
        public void ZipCommentRoundTrip()
        {
            var id = Guid.NewGuid();
            string file = Sound(id, "Comment");
            Guid parsedId;
            string type;
            int revision;
            DateTime timestamp;
            ResourcePackage.ParseZipComment(file, out parsedId, out type, out revision, out timestamp);
            Assert.Equal(id, parsedId);
            Assert.Equal("ESSAUDIO1", type);
            Assert.Equal(3, revision);
            Assert.Equal(new DateTime(2020, 5, 6, 7, 8, 9), timestamp);

            string plain = TempFile();
            using (var zip = new ZipOutputStream(File.Create(plain)))
            {
                // This zip has a package.xml entry but no comment. Parsing it does not throw, and
                // yields Guid.Empty with revision 0.
                zip.PutNextEntry(new ZipEntry("package.xml"));
            }
            ResourcePackage.ParseZipComment(plain, out parsedId, out type, out revision, out timestamp);
            Assert.Equal(Guid.Empty, parsedId);
            Assert.Equal(0, revision);
        }
    }
}
