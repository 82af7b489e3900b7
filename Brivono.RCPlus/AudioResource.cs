/*
 * Wraps a generic Resource as an audio package tagged with a fixed package type. It exposes typed
 * views over the base class's attachment and metadata dictionaries, and keeps no state of its own.
 * Attachment lookups return null when a key is absent. The product type and the list of sound
 * component types are stored in metadata as strings and converted on every get and set, so these
 * string formats are what actually gets persisted.
 */
using Common.Logging;
using Brivono.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Brivono.RCPlus
{
    public class AudioResource : Resource
    {
        private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        #region Fields

        /// <summary>
        /// Passed to the base constructor as the package type of every instance built here.
        /// </summary>
        public const String PackageType = "ESSAUDIO1";

        /// <summary>
        /// Attachment keys; the properties below look up the matching entry in Attachments and
        /// return null if it is missing.
        /// </summary>
        public const String KEY_CONTENT = "content";
        public const String KEY_PREVIEW = "preview";
        public const String KEY_LICENSE = "license";
        public const String KEY_SETTINGS = "settings";

        #endregion

        #region Constructor(s)

        /// <summary>
        /// Any contents are forwarded unchanged to Resource, so the attachments the properties read
        /// come from the base class.
        /// </summary>
        public AudioResource(Guid id, String name, String author, Int32 revision, DateTime timestamp, String desc, params ResourceContent[] contents) : base(id, name, PackageType, author, revision, timestamp, desc, contents)
        {
        }

        #endregion

        #region Properties

        public ResourceContent Content
        {
            get
            {
                if (Attachments.ContainsKey(KEY_CONTENT)) return Attachments[KEY_CONTENT];
                return null;
            }
        }

        public ResourceContent Settings
        {
            get
            {
                if (Attachments.ContainsKey(KEY_SETTINGS)) return Attachments[KEY_SETTINGS];
                return null;
            }
        }

        public ResourceContent License
        {
            get
            {
                if (Attachments.ContainsKey(KEY_LICENSE)) return Attachments[KEY_LICENSE];
                return null;
            }
        }

        public VehicleTypes ProductType
        {
            get
            {
                // A missing "product" entry is parsed as an empty string.
                var prod = VehicleTypeData.Parse(Metadata.ContainsKey("product") ? Metadata["product"] : "");
                // A parse result of None is replaced by a fixed default, so this getter never
                // returns None even when nothing was stored.
                if (prod == VehicleTypes.None) prod = VehicleTypes.BMW;
                return prod;
            }
            set
            {
                String prod = VehicleTypeData.Format(value);
                if (Metadata.ContainsKey("product"))
                {
                    Metadata["product"] = prod;
                }
                else
                {
                    Metadata.Add("product", prod);
                }
            }
        }

        /// <summary>
        /// Stored under "tracks" as enum names joined by '|', for example "A|B".
        /// </summary>
        public SoundComponentType[] ComponentTypes
        {
            get
            {
                if (!Metadata.ContainsKey("tracks")) return new SoundComponentType[0];
                String text = Metadata["tracks"];
                if (String.IsNullOrEmpty(text)) return new SoundComponentType[0];
                List<SoundComponentType> types = new List<SoundComponentType>();
                // Empty segments, names that fail to parse and repeats are skipped, and first-seen
                // order is kept: "A||X|B|A" with X invalid gives [A, B].
                foreach (String name in text.Split('|'))
                {
                    if (String.IsNullOrEmpty(name)) continue;
                    // A name that throws while parsing is dropped silently rather than failing the
                    // whole getter.
                    try
                    {
                        SoundComponentType type = (SoundComponentType)EnumHelper.Parse(typeof(SoundComponentType), name);
                        if (types.Contains(type)) continue;
                        types.Add(type);
                    }
                    catch (Exception)
                    {
                    }
                }
                return types.ToArray();
            }
            set
            {
                String data = null;
                // A null array is stored as an empty string, which the getter reads back as an
                // empty array, the same result as an empty input array.
                if (value == null)
                {
                    data = "";
                }
                else
                {
                    var sb = new StringBuilder();
                    foreach (var v in value)
                    {
                        // Duplicates in the input are written as given; only the getter removes
                        // them.
                        if (sb.Length > 0) sb.Append("|");
                        sb.Append(EnumHelper.GetName(typeof(SoundComponentType), v));
                    }
                    data = sb.ToString();
                }
                if (Metadata.ContainsKey("tracks"))
                {
                    Metadata["tracks"] = data;
                }
                else
                {
                    Metadata.Add("tracks", data);
                }
            }
        }
        #endregion
    }
}
