using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using Brivono.RCPlus.Packaging;
using ICSharpCode.SharpZipLib.Zip;

namespace Brivono.RCPlus.Tests
{
    /// <summary>
    /// The HTTP stand-in (stubs/WebServer/webserver.py) on a free localhost port, reached as the
    /// http_proxy, the way the program reaches its servers. Files go under Root/&lt;host&gt;/&lt;path&gt;,
    /// served over http and, through the proxy's tunnel, over https with its test CA, which Mono's
    /// user trust store is made to hold.
    /// </summary>
    public sealed class StandInWebServer : IDisposable
    {
        private static string trusted;
        private readonly Process process;

        public string Root { get; private set; }

        public StandInWebServer()
        {
            Root = Path.Combine(Path.GetTempPath(), "rcplus-www-" + Guid.NewGuid().ToString("N"));
            process = Start("WebServer/webserver.py", "--port 0 --root \"" + Root + "\"");
            Environment.SetEnvironmentVariable("http_proxy", "http://" + process.StandardOutput.ReadLine().Substring("listening on ".Length) + "/");
            string ca = process.StandardOutput.ReadLine().Substring("ca ".Length);
            if (ca != trusted)
            {
                using (var sync = Process.Start(new ProcessStartInfo("cert-sync", "--quiet --user \"" + ca + "\"") { UseShellExecute = false }))
                {
                    sync.WaitForExit();
                }
                trusted = ca;
            }
            WebRequest.DefaultWebProxy = WebRequest.GetSystemWebProxy();
        }

        /// <summary>Starts python3 on a stand-in under stubs/; its output is the caller's to read.</summary>
        public static Process Start(string script, string args)
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "stubs", script)))
            {
                dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
            }
            return Process.Start(new ProcessStartInfo("python3", "\"" + Path.Combine(dir, "stubs", script) + "\" " + args)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
            });
        }

        /// <summary>The file served for url, over http or https alike; its folder is made.</summary>
        public string PathOf(string url)
        {
            var uri = new Uri(url);
            string path = Path.Combine(Root, uri.Host, uri.AbsolutePath.TrimStart('/'));
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            return path;
        }

        public void Dispose()
        {
            process.Kill();
            process.WaitForExit();
        }
    }

    /// <summary>The files the tests serve, import and write: packages, zips, images, histories.</summary>
    internal static class TestFiles
    {
        public static readonly byte[] Pcm = Enumerable.Range(0, 3000).Select(i => (byte)i).ToArray();
        /// <summary>The sound's settings: the turbo volume at 60.</summary>
        public static readonly byte[] Settings = { 1, 0, (byte)SoundConfigKeys.TurboVolume, 2, 60 };
        public static readonly byte[] License = { 9, 8, 7 };

        public static string TempFile()
        {
            return Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".rcx");
        }

        /// <summary>
        /// A package as the resource builder makes it, written with the library's writer to the file
        /// (a new temp file by default): the tracks (Custom by default) hold Pcm; settings, licence, icon.
        /// </summary>
        public static string Sound(Guid id, string name, string file = null, int revision = 3, bool licence = true, VehicleTypes product = VehicleTypes.Car, params SoundComponentType[] tracks)
        {
            tracks = tracks.Length > 0 ? tracks : new[] { SoundComponentType.Custom };
            var sound = new SoundData(id, name);
            foreach (var type in tracks)
            {
                sound.Tracks[type] = new SoundComponent(Pcm);
            }
            var ms = new MemoryStream();
            sound.ToStream(ms);
            var resource = new AudioResource(id, name, "Brivono 发布", revision, new DateTime(2020, 5, 6, 7, 8, 9), "描述 text");
            resource.ProductType = product;
            resource.ComponentTypes = tracks;
            resource.UpdateContent(AudioResource.KEY_CONTENT, "application/octet-stream", ms.ToArray());
            resource.UpdateContent(AudioResource.KEY_SETTINGS, "application/octet-stream", Settings);
            if (licence) resource.UpdateContent(AudioResource.KEY_LICENSE, "application/octet-stream", License);
            resource.UpdateContent(Resource.KEY_ICON, "image/png", Png());
            file = file ?? TempFile();
            new ResourcePackage(new LocalPackageStore(Path.GetTempPath(), 0, null, DateTime.Now), resource).WriteToZip(file);
            return file;
        }

        private class Unseekable : MemoryStream
        {
            public override bool CanSeek { get { return false; } }
        }

        /// <summary>The package rewritten as a zip writer on an unseekable stream does it (sizes in data descriptors).</summary>
        public static byte[] Streamed(string file)
        {
            var streamed = new Unseekable();
            using (var zip = new ZipFile(file))
            using (var output = new ZipOutputStream(streamed))
            {
                output.SetComment(zip.ZipFileComment);
                foreach (ZipEntry entry in zip)
                {
                    output.PutNextEntry(new ZipEntry(entry.Name));
                    zip.GetInputStream(entry).CopyTo(output);
                }
            }
            return streamed.ToArray();
        }

        public static byte[] Zip(IDictionary<string, byte[]> entries)
        {
            var ms = new MemoryStream();
            using (var zip = new ZipOutputStream(ms))
            {
                foreach (var kv in entries)
                {
                    zip.PutNextEntry(new ZipEntry(kv.Key));
                    zip.Write(kv.Value, 0, kv.Value.Length);
                }
            }
            return ms.ToArray();
        }

        public static byte[] Png(int width = 2)
        {
            using (var bmp = new Bitmap(width, 2))
            using (var ms = new MemoryStream())
            {
                bmp.Save(ms, ImageFormat.Png);
                return ms.ToArray();
            }
        }

        /// <summary>The package.json of a model's information or factory package, as MessageFactory writes it.</summary>
        public static byte[] Json(DeviceFactoryData data, int revision = 1)
        {
            var msg = MessageFactory.Default.CreateMessage(Guid.NewGuid(), data, null, "model", "", "pub", revision, DateTime.Now);
            return System.Text.Encoding.UTF8.GetBytes(MessageFactory.Default.FormatMessage(msg, Newtonsoft.Json.Formatting.None));
        }

        /// <summary>A model's information package.json: icon.png, the icon24 given and skin.zip; vehicle 0's raw config v0.bin.</summary>
        public static byte[] InformationJson(int revision, string icon24)
        {
            var data = new DeviceFactoryData
            {
                Model = new DeviceFactoryData.ModelData { Id = 0x10, Name = "sim", FriendlyName = "Sim" },
                VehicleType = VehicleTypes.Car,
                Icon = "icon.png",
                Icon24 = icon24,
                SkinFile = "skin.zip",
            };
            data.Vehicles.Add(0, new DeviceFactoryData.VehicleData { ConfigRawFile = "v0.bin" });
            return Json(data, revision);
        }

        /// <summary>A model's factory package (revision 1): the settings, and the sound for vehicle 0.</summary>
        public static byte[] FactoryZip(byte[] rcx, DeviceFactoryData.ConfigData config = null, Dictionary<string, string> settings = null)
        {
            var data = new DeviceFactoryData { Config = config };
            data.Vehicles.Add(0, new DeviceFactoryData.VehicleData { SoundFiles = new List<string> { "sound.rcx" }, Configuration = settings });
            return Zip(new Dictionary<string, byte[]> { { "package.json", Json(data) }, { "sound.rcx", rcx } });
        }

        /// <summary>Skin zip made by ProductSkin.WriteXml: an 8x8 background at offset (5,6), one button.</summary>
        public static byte[] SkinZip()
        {
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            var skin = new ProductSkin();
            skin.AddImage("bg.png", new Bitmap(8, 8));
            skin.AddImage("b1.png", new Bitmap(3, 3));
            skin.AddImage("b1s.png", new Bitmap(4, 4));
            skin.SetBackground("bg.png", new Point2(5, 6));
            skin.AddButton("b1", "b1.png", "b1s.png", new Rectangle(10, 20, 30, 40));
            skin.WriteXml(Path.Combine(dir, "layout.xml"));
            return Zip(Directory.GetFiles(dir).ToDictionary(Path.GetFileName, File.ReadAllBytes));
        }

        public static string History(params string[] items)
        {
            return "<histories version=\"1.0\" xmlns=\"http://schemas.belvotec.com/rcplus/2014\">" + string.Concat(items) + "</histories>";
        }

        public static string Item(string version, string stage = "Release", string log = "BugFixed", string timestamp = "2021-02-03T04:05:06")
        {
            return "<historyItem><version>" + version + "</version><stage>" + stage + "</stage><description>d " + version +
                "</description><fileName>fw-" + version + ".bin</fileName><timestamp>" + timestamp +
                "</timestamp><changeLogs><log type=\"" + log + "\">change</log></changeLogs></historyItem>";
        }
    }
}
