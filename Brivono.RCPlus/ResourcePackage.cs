/*
 * Handles resource packages: zip archives that hold a package.xml manifest plus one entry per
 * attached content. ResourceContent records each attachment's name, type, length and hash, with or
 * without the bytes. ResourcePackage pairs a Resource parsed from the manifest with a PackageStore
 * that fetches content bytes on demand. When it writes a package, the zip comment repeats the id,
 * type, revision and timestamp, so these can be read without parsing the manifest. The stores
 * differ in where the bytes come from: a local folder, a zip file, zip bytes in memory, or the
 * server. Each store learns its owning package through SetOwner, which the package constructor
 * calls.
 */
using System;
using Brivono.Utils;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Net;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using ICSharpCode.SharpZipLib.Core;
using ICSharpCode.SharpZipLib.Zip;
using Common.Logging;

namespace Brivono.RCPlus
{
    /// <summary>
    /// Only the byte-array constructor computes Hash and Length from real bytes. The other
    /// constructors take length and hash as given and describe content held elsewhere, so HasData
    /// stays false until Data is assigned.
    /// </summary>
    public class ResourceContent
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public string BuildAction { get; private set; }
        public string Name { get; private set; }
        public string ContentType { get; private set; }
        public long Length { get; private set; }
        public byte[] Hash { get; private set; }
        public byte[] Data { get; set; }

        public bool HasData
        {
            get { return this.Data != null; }
        }

        public ResourceContent(string name, string contentType, byte[] data)
        {
            this.Name = name;
            this.ContentType = contentType;
            this.Length = data.Length;
            this.Hash = CommonMethods.ComputeHash(data);
            this.Data = data;
        }

        public ResourceContent(string name, string contentType, long length, byte[] hash)
        {
            this.Name = name;
            this.ContentType = contentType;
            this.Length = length;
            this.Hash = hash;
            this.Data = null;
        }

        public ResourceContent(string path, string contentType, long length, string hashString)
        {
            this.Name = path;
            this.ContentType = contentType;
            this.Length = length;
            this.Hash = CommonMethods.HashStringToBytes(hashString);
            this.Data = null;
        }

        public string HashString
        {
            get { return CommonMethods.HashStringFromBytes(this.Hash); }
        }

        /// <summary>
        /// The length is read as Int32 and the sha1 text is turned into bytes by HashStringToBytes.
        /// Any exception along the way is logged and turned into a null result, so callers must
        /// test for null rather than catch.
        /// </summary>
        public static ResourceContent FromXml(XmlElement elemContent, XmlNamespaceManager nsmgr)
        {
            ResourceContent result = null;
            try
            {
                string name = elemContent.GetAttribute("name");
                string contentType = XmlHelper.GetValueByInnerText(elemContent, "m:type", nsmgr, "");
                int contentLength = XmlHelper.GetValueByInnerTextInt32(elemContent, "m:length", nsmgr, 0);
                string contentSha1 = XmlHelper.GetValueByInnerText(elemContent, "m:sha1", nsmgr, "");
                result = new ResourceContent(name, contentType, contentLength, contentSha1);
            }
            catch (Exception e)
            {
                log.Error("Content节点格式不正确。", e);
                result = null;
            }
            return result;
        }

        /// <summary>
        /// Writes the counterpart of FromXml: a new element called name in the parent's namespace,
        /// with child elements type, length and sha1 that FromXml looks up through the m prefix.
        /// </summary>
        public void AppendToXml(XmlElement parent, string name)
        {
            XmlElement elemContent = parent.AppendChild(parent.OwnerDocument.CreateElement(name, parent.NamespaceURI)) as XmlElement;
            elemContent.SetAttribute("name", this.Name);
            XmlHelper.SetValueByInnerText(elemContent, "type", this.ContentType);
            XmlHelper.SetValueByInnerText(elemContent, "length", this.Length.ToString());
            XmlHelper.SetValueByInnerText(elemContent, "sha1", this.HashString);
        }
    }

    /// <summary>
    /// Apart from the Resource it wraps, every size, time and hash this class reports comes from
    /// its store and describes the whole package data, not any single content.
    /// </summary>
    public class ResourcePackage : IPackage, IDisposable
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public const string NamespaceURI = @"http://schemas.belvotec.com/rcplus/2014";

        private readonly PackageStore store;
        private readonly Resource resource;

        /// <summary>
        /// This is the hash of the store's whole package data, not of any attachment.
        /// </summary>
        public string HashString
        {
            get { return CommonMethods.HashStringFromBytes(this.Hash); }
        }

        public Guid Id
        {
            get { return this.resource.Id; }
        }

        public ResourcePackage(PackageStore store, Resource resource)
        {
            this.store = store;
            // Registering as owner gives stores that fetch by package Id access to this package's
            // Id.
            this.store.SetOwner(this);
            this.resource = resource;
        }

        public void Dispose()
        {
            this.resource.Dispose();
            GC.Collect();
        }

        public static void SignXml(XmlDocument xmlDoc, RSA Key)
        {
            // The empty reference URI signs the whole document. The enveloped transform leaves the
            // Signature element out of the digest, which is why the signature can be appended to
            // the root element afterwards. Null arguments are rejected with ArgumentException
            // carrying the parameter name.
            if (xmlDoc == null)
            {
                throw new ArgumentException("xmlDoc");
            }
            if (Key == null)
            {
                throw new ArgumentException("Key");
            }

            // Create a SignedXml object.
            SignedXml signedXml = new SignedXml(xmlDoc);

            // Add the key to the SignedXml document.
            signedXml.SigningKey = Key;

            // Create a reference to be signed.
            Reference reference = new Reference();
            reference.Uri = "";

            // Add an enveloped transformation to the reference.
            XmlDsigEnvelopedSignatureTransform env = new XmlDsigEnvelopedSignatureTransform();
            reference.AddTransform(env);

            // Add the reference to the SignedXml object.
            signedXml.AddReference(reference);

            // Compute the signature.
            signedXml.ComputeSignature();

            // Get the XML representation of the signature and save
            // it to an XmlElement object.
            XmlElement signatureElement = signedXml.GetXml();

            // Append the element to the package XML document.
            xmlDoc.DocumentElement.AppendChild(xmlDoc.ImportNode(signatureElement, true));
        }

        /// <summary>
        /// A null descriptor gives null. Otherwise the store is asked by content name, and it too
        /// returns null when it has nothing under that name.
        /// </summary>
        public byte[] GetContent(ResourceContent content)
        {
            if (content == null)
            {
                return null;
            }
            return this.store.GetData(content.Name);
        }

        public Image GetIconImage()
        {
            // A missing icon gives null data, which makes the MemoryStream constructor throw. That
            // throw lands in the catch, so a missing icon and a corrupt icon both give null.
            byte[] data = this.store.GetData(Resource.KEY_ICON);
            Image image = null;
            try
            {
                // Not disposed: the image reads from its stream for as long as it lives.
                image = Image.FromStream(new MemoryStream(data));
            }
            catch (Exception e)
            {
                log.Error("加载图标失败。", e);
                image = null;
            }
            return image;
        }

        /// <summary>
        /// This method and the two after it return null for any resource that is not an
        /// AudioResource, and also when the requested descriptor is null.
        /// </summary>
        public byte[] GetAudioContent()
        {
            AudioResource resource = this.resource as AudioResource;
            if (resource == null)
            {
                return null;
            }
            return this.GetContent(resource.Content);
        }

        public byte[] GetSoundSettings()
        {
            AudioResource resource = this.resource as AudioResource;
            if (resource == null)
            {
                return null;
            }
            return this.GetContent(resource.Settings);
        }

        public byte[] GetSoundLicense()
        {
            AudioResource resource = this.resource as AudioResource;
            if (resource == null)
            {
                return null;
            }
            return this.GetContent(resource.License);
        }

        public SoundData GetSoundData()
        {
            // With no audio content there is nothing to parse, so null is returned before any
            // stream is made.
            byte[] data = this.GetAudioContent();
            if (data == null)
            {
                return null;
            }
            using (Stream stream = new MemoryStream(data))
            {
                return SoundData.FromStream(stream);
            }
        }

        /// <summary>
        /// Builds the manifest document that the FromXml overloads accept: an XML declaration, then
        /// a package root in NamespaceURI with version "1.0", which FromXml requires exactly.
        /// </summary>
        public void ToXml(Stream stream)
        {
            XmlDocument xmldoc = new XmlDocument();
            XmlDeclaration xmldecl = xmldoc.CreateXmlDeclaration("1.0", "utf-8", null);
            xmldoc.AppendChild(xmldecl);

            XmlElement elemPackage = xmldoc.CreateElement("package", NamespaceURI);
            elemPackage.SetAttribute("version", "1.0");
            elemPackage.SetAttribute("xmlns", NamespaceURI);
            xmldoc.AppendChild(elemPackage);

            this.ToXml(elemPackage, false);

            xmldoc.Save(stream);
        }

        /// <summary>
        /// Appends one resource element in the package element's namespace and lets the Resource
        /// fill it.
        /// </summary>
        public void ToXml(XmlElement elemPackage, bool includeSources = false)
        {
            XmlDocument xmldoc = elemPackage.OwnerDocument;

            // 添加 <resource>
            XmlElement elemResource = elemPackage.AppendChild(xmldoc.CreateElement("resource", elemPackage.NamespaceURI)) as XmlElement;
            this.resource.ToXml(elemResource, false);
        }

        public static ResourcePackage FromXml(PackageStore store, string fileName)
        {
            var xmldoc = new XmlDocument();
            // With no resolver, loading does not fetch external DTDs or entities.
            xmldoc.XmlResolver = null;
            xmldoc.Load(fileName);
            return FromXml(store, xmldoc);
        }

        public static ResourcePackage FromXml(PackageStore store, XmlDocument xmldoc)
        {
            var nsmgr = new XmlNamespaceManager(xmldoc.NameTable);
            nsmgr.AddNamespace("m", NamespaceURI);

            var elemPackage = xmldoc.DocumentElement;
            // The root element's name must be package and its version attribute must be exactly
            // "1.0"; anything else throws before the resource is read.
            if (elemPackage == null || elemPackage.Name != "package")
            {
                throw new Exception("资源文件格式不正确。");
            }
            if (elemPackage.GetAttribute("version") != "1.0")
            {
                throw new FormatException("资源文件版本不正确。");
            }

            return FromXml(store, elemPackage, nsmgr);
        }

        public static ResourcePackage FromXml(PackageStore store, XmlElement elemPackage, XmlNamespaceManager nsmgr)
        {
            // The m prefix maps to NamespaceURI, so a resource element in any other namespace is
            // not found and the load fails.
            var elemResource = elemPackage.SelectSingleNode("m:resource", nsmgr) as XmlElement;
            if (elemResource == null)
            {
                throw new Exception("资源文件格式不正确。");
            }
            var resource = Resource.FromXml(elemResource);

            return new ResourcePackage(store, resource);
        }

        public Resource Resource
        {
            get { return this.resource; }
        }

        public IPackageStore Store
        {
            get { return this.store; }
        }

        public string ResourceType
        {
            get { return this.resource.Type; }
        }

        public int DataLength
        {
            get { return this.store.DataLength; }
        }

        public DateTime Timestamp
        {
            get { return this.store.Timestamp; }
        }

        public byte[] Hash
        {
            get { return this.store.Hash; }
        }

        /// <summary>
        /// Reads package.xml from the in-memory zip, parses it, and pairs the resulting Resource
        /// with a ZipStreamPackageStore over the same byte array. That store reopens the bytes for
        /// every later content read.
        /// </summary>
        public static ResourcePackage FromZip(byte[] zipData)
        {
            string filenameForDebug = null;

            ResourcePackage package = null;
            using (var memStream = new MemoryStream(zipData))
            {
                using (ZipFile zf = new ZipFile(memStream))
                {
                    string packageXmlText = null;
                    // A zip without the manifest entry fails here with FormatException.
                    ZipEntry packageXmlEntry = zf.GetEntry(Resource.KEY_PACKAGE);
                    if (packageXmlEntry == null)
                        throw new FormatException("Format error: not contain package.xml.");
                    using (Stream s = zf.GetInputStream(packageXmlEntry))
                    using (StreamReader reader = new StreamReader(s, Encoding.UTF8))
                    {
                        packageXmlText = reader.ReadToEnd();
                    }
                    log.DebugFormat("载入资源包XML描述文本[{0}] ...", filenameForDebug);
                    XmlDocument packageXml = new XmlDocument();
                    packageXml.XmlResolver = null;
                    try
                    {
                        // A parse error is logged and rethrown as a plain Exception whose message
                        // includes the parser's text.
                        packageXml.LoadXml(packageXmlText);
                    }
                    catch (System.Exception ex) 
                    {
                        log.ErrorFormat("Failed to load file {0} ." + ex.Message, filenameForDebug);
                        throw new Exception("Failed to load file ." + ex.Message);
                    }
                    package = ResourcePackage.FromXml(new ZipStreamPackageStore(zipData), packageXml);
                }
            }

            return package;
        }

        /// <summary>
        /// Checks the path first, then opens the zip only to read the manifest. The finally block
        /// closes the ZipFile whether parsing succeeds or throws. The returned package's
        /// ZipPackageStore reopens the file for each content request.
        /// </summary>
        public static ResourcePackage FromZip(String fileName)
        {
            if (String.IsNullOrEmpty(fileName))
            {
                throw new ArgumentException("fileName can not be empty.");
            }
            if (!File.Exists(fileName))
            {
                throw new FileNotFoundException("The file is not found.");
            }

            ResourcePackage package = null;
            ZipFile zf = null;
            try
            {
                FileInfo info = new FileInfo(fileName);
                byte[] zipData = File.ReadAllBytes(fileName);
                byte[] hash = CommonMethods.ComputeHash(zipData);

                zf = new ZipFile(fileName);
                string packageXmlText = null;
                ZipEntry packageXmlEntry = zf.GetEntry(Resource.KEY_PACKAGE);
                if (packageXmlEntry == null)
                    throw new FormatException("Format error: not contain package.xml.");
                using (Stream s = zf.GetInputStream(packageXmlEntry))
                using (StreamReader reader = new StreamReader(s, Encoding.UTF8))
                {
                    packageXmlText = reader.ReadToEnd();
                }
                log.DebugFormat("载入资源包XML描述文本[{0}] ...", fileName);
                XmlDocument packageXml = new XmlDocument();
                packageXml.XmlResolver = null;
                try
                {
                    packageXml.LoadXml(packageXmlText);
                }
                catch (System.Exception ex)
                {
                    log.ErrorFormat("Failed to load file {0} ." + ex.Message, fileName);
                    throw new Exception("Failed to load file ." + ex.Message);
                }
                package = ResourcePackage.FromXml(new ZipPackageStore(fileName), packageXml);
            }
            finally
            {
                if (zf != null)
                {
                    zf.Close();
                }
            }

            return package;
        }



        private static Regex regexComment = null;

        /// <summary>
        /// Reads only the archive comment, which is cheaper than opening the manifest. The regex is
        /// built on the first call. A comment that does not match gives Guid.Empty, a null type,
        /// revision 0 and 1970-01-01. When it matches, each field that fails TryParse falls back to
        /// its default value (Guid.Empty, 0, DateTime.MinValue). A failure to open the file is
        /// logged and rethrown as "File format error." with the cause attached.
        /// </summary>
        public static void ParseZipComment(String fileName, out Guid id, out String type, out int revision, out DateTime timestamp)
        {
            if (regexComment == null)
            {
                // \s+ between fields matches the line breaks FormatZipComment writes, and
                // IgnoreCase also accepts, for example, "rcx.package V1.0". The id, type and
                // timestamp must each contain no whitespace.
                regexComment = new Regex(@"RCX\.PACKAGE v1\.0\s+id: (?<id>\S+)\s+type: (?<type>\S+)\s+revision: (?<revision>\d+)\s+timestamp: (?<timestamp>\S+)", RegexOptions.Singleline | RegexOptions.IgnoreCase | RegexOptions.Compiled);
            }

            ZipFile zf = null;
            String comment = null;
            try
            {
                zf = new ZipFile(fileName);
                comment = zf.ZipFileComment;
            }
            catch (System.Exception ex)
            {
                log.Error("解压资源包失败。", ex);
                throw new Exception("File format error.", ex);
            }
            finally
            {
                if (zf != null)
                {
                    zf.Close();
                }
                zf = null;
            }

            Match m = regexComment.Match(comment);
            if (!m.Success)
            {
                id = Guid.Empty;
                type = null;
                revision = 0;
                timestamp = new DateTime(1970, 1, 1);
                return;
            }

            Guid.TryParse(m.Groups["id"].Value, out id);
            type = m.Groups["type"].Value;
            Int32.TryParse(m.Groups["revision"].Value, out revision);
            // DateTime.TryParse uses the current culture, but the sortable "s" text that
            // FormatZipComment writes parses under any culture.
            DateTime.TryParse(m.Groups["timestamp"].Value, out timestamp);
        }

        /// <summary>
        /// Writes the five-line comment that ParseZipComment matches. The id is 32 lower-case hex
        /// digits, a form Guid.TryParse accepts. The timestamp uses the sortable "s" pattern, which
        /// carries no offset.
        /// </summary>
        public static String FormatZipComment(Guid id, String type, int revision, DateTime timestamp)
        {
            StringBuilder buffer = new StringBuilder();
            buffer.AppendLine("RCX.PACKAGE v1.0");
            buffer.AppendLine("id: " + id.ToString("N").ToLower());
            buffer.AppendLine("type: " + type);
            buffer.AppendLine("revision: " + revision.ToString());
            buffer.AppendLine("timestamp: " + timestamp.ToString("s"));

            return buffer.ToString();
        }

        /// <summary>
        /// Writes the comment first, then package.xml as the first entry, then one entry per
        /// attachment under its content name. Each attachment uses the bytes already loaded in the
        /// descriptor, or fetches them from the store when none are loaded.
        /// </summary>
        public void WriteToZip(String fileName)
        {
            ZipOutputStream zf = new ZipOutputStream(File.Create(fileName));

            string comment = ResourcePackage.FormatZipComment(this.resource.Id, this.resource.Type, this.resource.Revision, this.resource.Timestamp);
            zf.SetComment(comment);

            zf.PutNextEntry(new ZipEntry(Resource.KEY_PACKAGE));
            using (MemoryStream stream = new MemoryStream())
            {
                // The manifest is rendered into memory first, so it can be written to the entry in
                // one block.
                this.ToXml(stream);
                byte[] data = stream.ToArray();
                zf.Write(data, 0, data.Length);
            }
            zf.CloseEntry();

            foreach (ResourceContent content in this.resource.Attachments.Values)
            {
                byte[] data = null;
                if (content.HasData)
                {
                    data = content.Data;
                }
                else
                {
                    data = this.store.GetData(content.Name);
                }

                zf.PutNextEntry(new ZipEntry(content.Name));
                zf.Write(data, 0, data.Length);
                zf.CloseEntry();
            }

            zf.Close();
        }

        /// <summary>
        /// Walks the entries in stream order. Each entry's output path passes GetEntryOutputPath
        /// before any folder or file is created, so one bad name stops extraction at that entry.
        /// </summary>
        static void DecompressArchive(string path, ZipInputStream stream)
        {
            ZipEntry entry;
            while ((entry = stream.GetNextEntry()) != null)
            {
                String outputFilename = ResourcePackage.GetEntryOutputPath(path, entry.Name);
                if (entry.IsDirectory)
                {
                    Directory.CreateDirectory(outputFilename);
                }
                else
                {
                    FileStream outputStream = File.Create(outputFilename);
                    long size = entry.Size;
                    // A block at a time: entries with data descriptors have no size here (-1).
                    byte[] data = new byte[4096];
                    while (true)
                    {
                        size = stream.Read(data, 0, data.Length);
                        if (size > 0)
                        {
                            outputStream.Write(data, 0, (int)size);
                        }
                        else
                        {
                            break;
                        }
                    }
                    outputStream.Close();
                }
            }
        }

        /// <summary>
        /// Resolves the entry name against the base folder and rejects any result outside it. For
        /// example, with base C:\out, the entry "a/b.wav" gives C:\out\a\b.wav and is accepted,
        /// while "../x.wav" gives C:\x.wav and throws InvalidDataException. The separator appended
        /// to the prefix stops C:\outside\x from passing as a child of C:\out. The base folder
        /// itself is allowed, and case is ignored.
        /// </summary>
        private static string GetEntryOutputPath(string path, string entryName)
        {
            string basePath = Path.GetFullPath(String.IsNullOrEmpty(path) ? "." : path);
            string fullPath = Path.GetFullPath(Path.Combine(basePath, entryName));
            string prefix = basePath.EndsWith(Path.DirectorySeparatorChar.ToString()) ? basePath : basePath + Path.DirectorySeparatorChar;
            if (!fullPath.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)
                && !String.Equals(fullPath, basePath, StringComparison.OrdinalIgnoreCase))
            {
                throw new InvalidDataException(String.Format("Invalid entry name '{0}'.", entryName));
            }
            return fullPath;
        }

        /// <summary>
        /// Creates the output folder if needed. The finally block closes the input stream even when
        /// an entry is rejected, but files already written stay in place.
        /// </summary>
        public static void Extract(string fileName, string outputPath)
        {
            ZipInputStream inputZip = null;

            try
            {
                if (!Directory.Exists(outputPath))
                {
                    Directory.CreateDirectory(outputPath);
                }

                inputZip = new ZipInputStream(File.OpenRead(fileName));
                ResourcePackage.DecompressArchive(outputPath, inputZip);
            }
            finally
            {
                if (inputZip != null)
                {
                    inputZip.Close();
                }
            }
        }

        /// <summary>
        /// Returns null for an empty file name or a missing entry. Otherwise it reads the entry
        /// into a buffer of entry.Size bytes, which ReadFully fills completely, and closes the
        /// archive in the finally block.
        /// </summary>
        public static byte[] GetData(string zipFileName, string name)
        {
            if (string.IsNullOrEmpty(zipFileName))
            {
                return null;
            }
            ZipFile zip = null;
            try
            {
                zip = new ZipFile(zipFileName);
                ZipEntry entry = zip.GetEntry(name);
                if (entry == null)
                {
                    return null;
                }
                var data = new byte[entry.Size];
                using (Stream stream = zip.GetInputStream(entry))
                {
                    StreamUtils.ReadFully(stream, data);
                }
                return data;
            }
            finally
            {
                if (zip != null)
                {
                    zip.Close();
                }
            }
        }
    }

    /// <summary>
    /// Stores report the length, hash and timestamp of the whole package data. Subclasses either
    /// pass these values to the protected constructor or set the fields themselves.
    /// HttpPackageStore and Http2PackageStore return null until SetOwner has supplied a package.
    /// </summary>
    public abstract class PackageStore : IPackageStore, IDisposable
    {
        protected int dataLength;
        protected byte[] dataHash;
        protected DateTime timestamp;

        protected IPackage package;

        protected PackageStore()
        {

        }

        protected PackageStore(int dataLength, byte[] dataHash, DateTime timestamp)
        {
            this.dataLength = dataLength;
            this.dataHash = dataHash;
            this.timestamp = timestamp;
        }

        public abstract byte[] GetData(string contentName);

        /// <summary>
        /// Called by the Package and ResourcePackage constructors; a later call replaces the
        /// earlier owner.
        /// </summary>
        internal void SetOwner(IPackage owner)
        {
            this.package = owner;
        }

        public virtual void Dispose()
        {

        }

        public int DataLength { get { return this.dataLength; } }

        public DateTime Timestamp { get { return this.timestamp; } }

        public byte[] Hash { get { return this.dataHash; } }
    }

    public class LocalPackageStore : PackageStore
    {
        private string basePath;

        public LocalPackageStore(string basePath, int dataLength, byte[] dataHash, DateTime timestamp)
            : base(dataLength, dataHash, timestamp)
        {
            this.basePath = basePath;
        }

        /// <summary>
        /// A null name gives null, as does a file that does not exist. A store with no base path
        /// throws DirectoryNotFoundException instead.
        /// </summary>
        public override byte[] GetData(string contentName)
        {
            if (contentName == null)
            {
                return null;
            }
            if (String.IsNullOrEmpty(this.basePath))
            {
                throw new DirectoryNotFoundException();
            }
            string fileName = Path.Combine(this.basePath, contentName);
            if (!File.Exists(fileName))
            {
                return null;
            }
            return File.ReadAllBytes(fileName);
        }

        public string BasePath
        {
            get { return this.basePath; }
            set { this.basePath = value; }
        }
    }

    public class ZipPackageStore : PackageStore
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly string fileName;

        /// <summary>
        /// Reads the whole file once to record its length, last write time and hash. The bytes are
        /// not kept, so each GetData call reopens the file.
        /// </summary>
        public ZipPackageStore(string fileName)
        {
            if (String.IsNullOrEmpty(fileName))
            {
                throw new ArgumentException("fileName can not be empty.");
            }
            if (!File.Exists(fileName))
            {
                throw new FileNotFoundException("未找到指定文件。");
            }

            this.fileName = fileName;

            var info = new FileInfo(fileName);
            byte[] zipData = File.ReadAllBytes(fileName);

            this.dataLength = zipData.Length;
            this.timestamp = info.LastWriteTime;
            this.dataHash = CommonMethods.ComputeHash(zipData);
        }

        public override byte[] GetData(string contentName)
        {
            if (contentName == null)
            {
                return null;
            }
            ZipFile zip = null;
            try
            {
                zip = new ZipFile(this.fileName);
                ZipEntry entry = zip.GetEntry(contentName);
                if (entry == null)
                {
                    return null;
                }
                // The buffer is sized from the entry's recorded size, and ReadFully fills it
                // completely.
                var data = new byte[entry.Size];
                using (Stream stream = zip.GetInputStream(entry))
                {
                    StreamUtils.ReadFully(stream, data);
                }
                return data;
            }
            finally
            {
                if (zip != null)
                {
                    zip.Close();
                }
            }
        }
    }

    public class ZipStreamPackageStore : PackageStore
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly byte[] zipData;

        /// <summary>
        /// Keeps the caller's array as given, so later changes to that array show up in reads.
        /// There is no file time, so the timestamp is the moment the store is created.
        /// </summary>
        public ZipStreamPackageStore(byte[] zipData)
        {
            this.zipData = zipData;

            this.dataLength = zipData.Length;
            this.timestamp = DateTime.Now;
            this.dataHash = CommonMethods.ComputeHash(zipData);
        }

        public override byte[] GetData(string contentName)
        {
            if (contentName == null)
            {
                return null;
            }

            // Each call builds a new stream and ZipFile over the bytes, so calls share no read
            // position.
            using (var memStream = new MemoryStream(this.zipData))
            {
                using (ZipFile zf = new ZipFile(memStream))
                {
                    ZipEntry entry = zf.GetEntry(contentName);
                    if (entry == null)
                    {
                        return null;
                    }
                    var data = new byte[entry.Size];
                    using (Stream stream = zf.GetInputStream(entry))
                    {
                        StreamUtils.ReadFully(stream, data);
                    }
                    return data;
                }
            }
        }
    }

    public class HttpPackageStore : PackageStore
    {
        private readonly string baseUrl;

        public HttpPackageStore(string baseUrl, int dataLength, byte[] dataHash, DateTime timestamp)
            : base(dataLength, dataHash, timestamp)
        {
            this.baseUrl = baseUrl;
            this.dataLength = dataLength;
            this.dataHash = dataHash;
            this.timestamp = timestamp;
        }

        /// <summary>
        /// Content is fetched through ResourceService.Default by the owning package's Id and the
        /// content name, so nothing can be fetched until SetOwner has run.
        /// </summary>
        public override byte[] GetData(string contentName)
        {
            if (contentName == null)
            {
                return null;
            }
            if (this.package == null)
            {
                return null;
            }
            return ResourceService.Default.GetResourceContent(this.package.Id, contentName);
        }
    }

    public class Http2PackageStore : PackageStore
    {
        private readonly string baseUrl;

        public Http2PackageStore(string baseUrl, int dataLength, byte[] dataHash, DateTime timestamp)
            : base(dataLength, dataHash, timestamp)
        {
            this.baseUrl = baseUrl;
            this.dataLength = dataLength;
            this.dataHash = dataHash;
            this.timestamp = timestamp;
        }

        public override byte[] GetData(string contentName)
        {
            if (contentName == null)
            {
                return null;
            }
            if (this.package == null)
            {
                return null;
            }

            // The name is resolved relative to baseUrl by URI rules. A base whose path is /res/pkg
            // resolves a.wav to /res/a.wav, while /res/pkg/ gives /res/pkg/a.wav.
            var uri = new Uri(new Uri(this.baseUrl), contentName);
            using (WebClient client = new WebClient())
            {
                try
                {
                    byte[] data = client.DownloadData(uri);
                    if (data != null)
                    {
                        return data;
                    }
                }
                catch (WebException webEx)
                {
                    // A 404 response becomes KeyNotFoundException naming the item. Every other web
                    // failure becomes an Exception that wraps the WebException.
                    HttpWebResponse resp = webEx.Response as HttpWebResponse;
                    if (resp != null)
                    {
                        if (resp.StatusCode == HttpStatusCode.NotFound)
                        {
                            throw new KeyNotFoundException(String.Format("Can't found item '{0}'.", contentName));
                        }
                    }
                    throw new Exception("Can't connect to the RC+ server.", webEx);
                }
                catch (Exception ex)
                {
                    throw ex;
                }

            }
            // Reached only when DownloadData returns null.
            return null;
        }
    }
}
