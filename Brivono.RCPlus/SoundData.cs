using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Brivono.RCPlus
{
    /// <summary>
    /// The kinds of track in a sound resource. Each slot has one value; the writers of each
    /// device generation look it up under their own name:
    /// engine = Idle1 = Level1 (V1 Standard) = EngineLoop (V2/V3 Engine);
    /// Rev = LaunchStart (V2/V3 Launch); Brake = Level2 (V1 Break) = CollisionSound (V2/V3 Collision);
    /// Turbo = Level3 (V1 Valve); Custom = Care (V1 Special) = Sound0 (V2/V3 Horn0/Horn1).
    /// Idle2 and RevFull have no device slot.
    /// </summary>
    public enum SoundComponentType
    {
        Idle1 = 0,
        Idle2 = 1,
        Rev = 2,
        RevFull = 3,
        Turbo = 4,
        Custom = 5,
        Brake = 6,

        Level1 = Idle1,
        Level2 = Brake,
        Level3 = Turbo,
        Care = Custom,

        EngineLoop = Idle1,
        LaunchStart = Rev,
        CollisionSound = Brake,
        Sound0 = Custom,
    }

    /// <summary>
    /// One track: raw PCM as sent to the device (the resource builder makes 44.1 kHz, 16-bit, mono).
    /// </summary>
    public class SoundComponent
    {
        public SoundComponent(byte[] rawData)
        {
            this.RawData = rawData;
        }

        public byte[] RawData { get; private set; }
    }

    /// <summary>
    /// The "content" attachment of an audio resource. Stream format (little-endian):
    /// "RCSD" (4 bytes), u16 version = 1, 16-byte id (Guid.ToByteArray), i32 byte length +
    /// UTF-8 name, i32 track count, then per track: i32 SoundComponentType value, i32 length,
    /// that many bytes of raw PCM.
    /// </summary>
    public class SoundData
    {
        private static readonly byte[] Magic = Encoding.ASCII.GetBytes("RCSD");
        private const ushort Version = 1;

        private readonly Dictionary<SoundComponentType, SoundComponent> tracks = new Dictionary<SoundComponentType, SoundComponent>();

        public SoundData(Guid id, string name)
        {
            this.Id = id;
            this.Name = name;
        }

        public Guid Id { get; private set; }

        public string Name { get; private set; }

        public IDictionary<SoundComponentType, SoundComponent> Tracks
        {
            get { return this.tracks; }
        }

        public static SoundData FromStream(Stream stream)
        {
            var reader = new BinaryReader(stream, Encoding.UTF8);
            byte[] magic = reader.ReadBytes(Magic.Length);
            if (magic.Length != Magic.Length || Encoding.ASCII.GetString(magic) != "RCSD")
            {
                throw new FormatException("Not a sound data stream.");
            }
            ushort version = reader.ReadUInt16();
            if (version != Version)
            {
                throw new FormatException("Unsupported sound data version " + version + ".");
            }
            var id = new Guid(reader.ReadBytes(16));
            string name = Encoding.UTF8.GetString(ReadBlock(reader));
            var data = new SoundData(id, name);
            int count = reader.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                var type = (SoundComponentType)reader.ReadInt32();
                data.Tracks[type] = new SoundComponent(ReadBlock(reader));
            }
            return data;
        }

        public void ToStream(Stream stream)
        {
            var writer = new BinaryWriter(stream, Encoding.UTF8);
            writer.Write(Magic);
            writer.Write(Version);
            writer.Write(this.Id.ToByteArray());
            WriteBlock(writer, Encoding.UTF8.GetBytes(this.Name ?? ""));
            writer.Write(this.tracks.Count);
            foreach (var track in this.tracks)
            {
                writer.Write((int)track.Key);
                WriteBlock(writer, track.Value.RawData ?? new byte[0]);
            }
            writer.Flush();
        }

        public void Save(string fileName)
        {
            using (var stream = File.Create(fileName))
            {
                this.ToStream(stream);
            }
        }

        private static byte[] ReadBlock(BinaryReader reader)
        {
            int length = reader.ReadInt32();
            if (length < 0)
            {
                throw new FormatException("Bad sound data length.");
            }
            byte[] data = reader.ReadBytes(length);
            if (data.Length != length)
            {
                throw new EndOfStreamException();
            }
            return data;
        }

        private static void WriteBlock(BinaryWriter writer, byte[] data)
        {
            writer.Write(data.Length);
            writer.Write(data);
        }
    }
}
