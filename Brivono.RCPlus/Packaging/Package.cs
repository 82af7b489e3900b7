/*
 * Wraps a Message together with the store that holds its attachment bytes. FromZip reads
 * package.json from the archive to parse the message, then pairs the message with a store over the
 * same file or bytes. The constructor registers itself with the store as owner and indexes
 * attachments by name, ignoring case. It skips null entries and null names, and a later duplicate
 * name replaces an earlier one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using ICSharpCode.SharpZipLib.Zip;
using Quadevo.ConnectedHome;

namespace Brivono.RCPlus.Packaging
{
    /// <summary>
    /// A data package: a zip holding package.json (a Message, see MessageFactory) and one entry
    /// per attachment, named by the attachment.
    /// </summary>
    public class Package : IPackage
    {
        public const string KEY_PACKAGE = "package.json";

        private readonly PackageStore store;
        private readonly Message message;
        private readonly Dictionary<string, PackageAttachment> attachments = new Dictionary<string, PackageAttachment>(StringComparer.OrdinalIgnoreCase);

        public Package(PackageStore store, Message message)
        {
            this.store = store;
            this.store.SetOwner(this);
            this.message = message;
            if (message.Attachments != null)
            {
                foreach (var attachment in message.Attachments)
                {
                    if (attachment != null && attachment.Name != null)
                    {
                        this.attachments[attachment.Name] = attachment;
                    }
                }
            }
        }

        public Guid Id
        {
            get { return this.message.Header.MessageId; }
        }

        public int Revision
        {
            get { return this.message.Header.Revision; }
        }

        public MessagePayload Payload
        {
            get { return this.message.Payload; }
        }

        public IDictionary<string, PackageAttachment> Attachments
        {
            get { return this.attachments; }
        }

        /// <summary>
        /// The attachment's bytes, or null when the store has none under that name.
        /// </summary>
        public byte[] GetAttachmentData(string name)
        {
            return this.store.GetData(name);
        }

        public static Package FromZip(string fileName)
        {
            // The file is read twice: first by the ZipPackageStore constructor, which hashes it,
            // then whole by ReadMessage to parse package.json.
            return new Package(new ZipPackageStore(fileName), ReadMessage(File.ReadAllBytes(fileName)));
        }

        public static Package FromZip(byte[] zipData)
        {
            return new Package(new ZipStreamPackageStore(zipData), ReadMessage(zipData));
        }

        private static Message ReadMessage(byte[] zipData)
        {
            using (var memStream = new MemoryStream(zipData))
            using (var zf = new ZipFile(memStream))
            {
                ZipEntry entry = zf.GetEntry(KEY_PACKAGE);
                if (entry == null)
                {
                    // An archive without package.json is rejected with FormatException before any
                    // message is built.
                    throw new FormatException("Format error: not contain " + KEY_PACKAGE + ".");
                }
                using (Stream s = zf.GetInputStream(entry))
                using (var reader = new StreamReader(s, Encoding.UTF8))
                {
                    // The payload is filled only for types registered with MessageFactory.Default
                    // beforehand; otherwise Payload is null.
                    return MessageFactory.Default.ParseMessage(reader.ReadToEnd());
                }
            }
        }
    }
}
