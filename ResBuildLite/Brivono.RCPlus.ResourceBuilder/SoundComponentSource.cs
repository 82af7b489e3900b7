/*
 * Models the editable source of one package track and its XML file form. Create picks the class by
 * track kind, so Load reads the type attribute first, builds the matching object and then lets
 * ReadXml restore that kind's settings. Save writes the type and calls WriteXml, the mirror step.
 * Only the Custom kind has settings and clips and yields audio: it concatenates the clip PCM
 * files, read anew on each GetRawData call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Brivono.Utils;

namespace Brivono.RCPlus.ResourceBuilder
{
    /// <summary>
    /// Raw PCM data (44.1 kHz, 16-bit, mono, no header) kept in a file.
    /// </summary>
    public class RawAudioData
    {
        /// <summary>
        /// The file is not touched here; GetData reads it whole on every call, so a missing file
        /// fails only then.
        /// </summary>
        public RawAudioData(string fileName)
        {
            this.FileName = fileName;
        }

        public string FileName { get; private set; }

        public byte[] GetData()
        {
            return File.ReadAllBytes(this.FileName);
        }
    }

    /// <summary>
    /// One clip of a sound component.
    /// </summary>
    public class AudioClip
    {
        public AudioClip(RawAudioData data)
        {
            this.Data = data;
        }

        public RawAudioData Data { get; private set; }
    }

    /// <summary>
    /// The source of one track of a sound package, saved as an XML file:
    /// <c>&lt;component type="…"&gt;</c> with the settings of its kind.
    /// </summary>
    public class SoundComponentSource
    {
        protected SoundComponentSource(SoundComponentType type)
        {
            this.Type = type;
        }

        public SoundComponentType Type { get; private set; }

        public static SoundComponentSource Create(SoundComponentType type)
        {
            if (type == SoundComponentType.Custom)
                return new CustomSoundComponentSource();
            return new SoundComponentSource(type);
        }

        public void Save(string xmlFile)
        {
            var doc = new XmlDocument();
            var elem = doc.AppendChild(doc.CreateElement("component")) as XmlElement;
            // The kind is stored by enum name, which Load parses back with EnumHelper.Parse.
            elem.SetAttribute("type", EnumHelper.GetName(typeof(SoundComponentType), this.Type));
            this.WriteXml(elem);
            using (var stream = File.Create(xmlFile))
            {
                doc.Save(stream);
            }
        }

        public static SoundComponentSource Load(string xmlFile)
        {
            var doc = new XmlDocument();
            // With no resolver, external DTDs or entities named in the file are not fetched while
            // loading.
            doc.XmlResolver = null;
            using (var stream = File.OpenRead(xmlFile))
            {
                doc.Load(stream);
            }
            // The root element's name is not checked; only its type attribute decides the class.
            var type = (SoundComponentType)EnumHelper.Parse(typeof(SoundComponentType), doc.DocumentElement.GetAttribute("type"));
            var source = Create(type);
            source.ReadXml(doc.DocumentElement);
            return source;
        }

        /// <summary>
        /// The raw PCM of the track.
        /// </summary>
        public virtual byte[] GetRawData()
        {
            return new byte[0];
        }

        protected virtual void WriteXml(XmlElement elem)
        {
        }

        protected virtual void ReadXml(XmlElement elem)
        {
        }
    }

    /// <summary>
    /// A track made of raw clips, played whole or in part, looped or not.
    /// </summary>
    public class CustomSoundComponentSource : SoundComponentSource
    {
        public CustomSoundComponentSource() : base(SoundComponentType.Custom)
        {
            this.RawAudios = new List<AudioClip>();
        }

        public IList<AudioClip> RawAudios { get; private set; }

        public bool WholeSegment { get; set; }

        public int LoopCount { get; set; }

        public bool LoopEnabled { get; set; }

        /// <summary>
        /// The clips one after another.
        /// </summary>
        public override byte[] GetRawData()
        {
            using (var stream = new MemoryStream())
            {
                foreach (var clip in this.RawAudios)
                {
                    byte[] data = clip.Data.GetData();
                    stream.Write(data, 0, data.Length);
                }
                // Clips are joined with no gap or header, in list order: clips of 1000 and 500
                // bytes give 1500 bytes.
                return stream.ToArray();
            }
        }

        protected override void WriteXml(XmlElement elem)
        {
            // XmlConvert writes culture-independent text ('true', '3'), which the XmlConvert calls
            // in ReadXml parse back.
            elem.SetAttribute("wholeSegment", XmlConvert.ToString(this.WholeSegment));
            elem.SetAttribute("loopCount", XmlConvert.ToString(this.LoopCount));
            elem.SetAttribute("loopEnabled", XmlConvert.ToString(this.LoopEnabled));
            foreach (var clip in this.RawAudios)
            {
                var elemClip = elem.AppendChild(elem.OwnerDocument.CreateElement("clip")) as XmlElement;
                // The path is stored as held; a relative one later resolves against the current
                // directory, not the XML file's folder.
                elemClip.SetAttribute("raw", clip.Data.FileName);
            }
        }

        protected override void ReadXml(XmlElement elem)
        {
            // A missing attribute reads as an empty string, which XmlConvert rejects, so the load
            // fails.
            this.WholeSegment = XmlConvert.ToBoolean(elem.GetAttribute("wholeSegment"));
            this.LoopCount = XmlConvert.ToInt32(elem.GetAttribute("loopCount"));
            this.LoopEnabled = XmlConvert.ToBoolean(elem.GetAttribute("loopEnabled"));
            // Clearing first makes a load replace the clips instead of appending to them.
            this.RawAudios.Clear();
            // Only direct children named clip are taken, in document order, which becomes the
            // playback order.
            foreach (XmlElement elemClip in elem.SelectNodes("clip"))
            {
                this.RawAudios.Add(new AudioClip(new RawAudioData(elemClip.GetAttribute("raw"))));
            }
        }
    }
}
