using System;
using Brivono.RCPlus.Devices;

namespace Brivono.RCPlus
{
    /// <summary>
    /// One vehicle (sound set) of a module: its audio config and installed sounds.
    /// </summary>
    public class Vehicle
    {
        private readonly SoundDevice owner;

        public Vehicle(SoundDevice owner, byte id, IAudioConfig config)
        {
            this.owner = owner;
            this.Id = id;
            this.Config = config;
        }

        public byte Id { get; private set; }

        public IAudioConfig Config { get; private set; }

        /// <summary>
        /// One entry per sound slot of the model.
        /// </summary>
        public SoundComponentItem[] SoundComponents { get; set; }

        /// <summary>
        /// Reads the audio config from the module into Config.
        /// </summary>
        public void ReloadConfig()
        {
            this.owner.ReloadAudioConfig(this);
        }

        /// <summary>
        /// Writes Config to the module.
        /// </summary>
        public void SaveConfig()
        {
            this.owner.SaveAudioConfig(this);
        }
    }

    /// <summary>
    /// A sound installed in a slot (Id = Guid.Empty and Name = null for an empty slot).
    /// </summary>
    public class SoundComponentItem
    {
        public SoundComponentItem(Guid id, AudioType audioType, string name)
        {
            this.Id = id;
            this.AudioType = audioType;
            this.Name = name;
        }

        public Guid Id { get; private set; }

        public AudioType AudioType { get; private set; }

        public string Name { get; private set; }
    }

    /// <summary>
    /// One track to write: the id and name of its sound resource and the raw PCM.
    /// </summary>
    public class AudioTrack
    {
        public AudioTrack(Guid id, string name, byte[] data)
        {
            this.Id = id;
            this.Name = name;
            this.Data = data;
        }

        public Guid Id { get; private set; }

        public string Name { get; private set; }

        public byte[] Data { get; private set; }
    }

    /// <summary>
    /// The system config block of a module (512 bytes).
    /// </summary>
    public interface IDeviceConfig
    {
        string FriendlyName { get; set; }

        Guid SelectedSoundBox { get; set; }

        string SelectedSoundBoxName { get; set; }

        byte[] ToBytes(DeviceConfigVersion version);

        void FromBytes(byte[] buffer, int offset);
    }

    /// <summary>
    /// The audio config block of one vehicle (512 bytes).
    /// </summary>
    public interface IAudioConfig
    {
        void FromBytes(byte[] buffer, int offset);

        int ToBytes(byte[] buffer, int offset);

        void CopyTo(IAudioConfig config);
    }

    /// <summary>
    /// Flash layout of a module.
    /// </summary>
    public interface IDeviceFlashInfo
    {
        byte VehicleCount { get; }

        uint TotalSpace { get; }

        uint FreeSpace { get; }
    }
}
