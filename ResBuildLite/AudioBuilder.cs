/*
 * Turns one MP3 or WAV file into a resource package that holds a looping custom sound. Build
 * stages a temporary folder and calls GetAudioRawFile to decode and resample the audio into
 * headerless 44.1 kHz 16-bit mono PCM bytes. It then writes a fixed icon, a project document and a
 * custom sound component into that folder, builds the package and copies it to the output path.
 * The constructor only stores the three values that Build reads; GetAudioRawFile takes its paths
 * as parameters.
 */
using NAudio.Wave;
using Brivono.RCPlus;
using Brivono.RCPlus.ResourceBuilder;
using System;
using System.IO;
using System.Linq;

namespace Brivono.RCPlus.ResourceBuilder.WinLite
{
    public class AudioBuilder
    {
        private readonly string audioFile;

        private readonly VehicleTypes target;

        private readonly string outputFile;

        public AudioBuilder(string audioFile, VehicleTypes target, string outputFile)
        {
            this.audioFile = audioFile;
            this.target = target;
            this.outputFile = outputFile;
        }

        /// <summary>
        /// The reader is chosen by extension, ignoring case. Any other extension throws
        /// NotSupportedException before a reader exists, so the finally block only runs once
        /// waveStream is set. The 3 MB cap is 3145728 bytes, and at 88200 bytes per second (44100
        /// samples of 2 bytes each) that is about 35.7 seconds of sound.
        /// </summary>
        private void GetAudioRawFile(string audioFile, string outputRawFile)
        {
            WaveStream waveStream = null;
            switch (Path.GetExtension(audioFile).ToLower())
            {
                case ".mp3":
                    waveStream = new Mp3FileReader(audioFile);
                    break;
                case ".wav":
                    waveStream = new WaveFileReader(audioFile);
                    break;
                default:
                    throw new NotSupportedException();
            }

            WaveFormat mono16bit = new WaveFormat(44100, 16, 1);
            try
            {
                using (var stream = new WaveFormatConversionStream(mono16bit, waveStream))
                {
                    var audioBytes = new byte[3 * 1024 * 1024]; // 3 MB to avoid too long sound clip.
                    stream.Position = 0;
                    int count = 0, read;
                    // Read may return fewer bytes than asked for, so the loop keeps filling from
                    // the current offset until the buffer is full or Read returns 0; the resize
                    // then trims the unused tail.
                    while (count < audioBytes.Length && (read = stream.Read(audioBytes, count, audioBytes.Length - count)) > 0)
                        count += read;
                    Array.Resize(ref audioBytes, count);

                    File.WriteAllBytes(outputRawFile, audioBytes);
                }
            }
            finally
            {
                waveStream.Close();
            }
        }

        /// <summary>
        /// Stages all intermediate files in a fresh temp folder, builds the package, copies it to
        /// the output file, then removes the folder, also when the build fails.
        /// </summary>
        public void Build()
        {
            string rootPath = null;

            // Up to 100 random names are tried, and a name is taken only if neither a folder nor a
            // file already exists at that path.
            for (int i = 0; i < 100; i++)
            {
                string path = Path.Combine(Path.GetTempPath(), "rcx_" + Path.GetFileNameWithoutExtension(Path.GetRandomFileName()));
                if (!Directory.Exists(path) && !File.Exists(path))
                {
                    rootPath = path;
                    break;
                }
            }
            if (rootPath == null)
                throw new Exception("Failed to create temp path.");
            try
            {
                Directory.CreateDirectory(rootPath);
            }
            catch (Exception ex)
            {
                throw new Exception("Failed to create temp path.", ex);
            }

            try
            {
                var audioRawTempFile = Path.Combine(rootPath, "custom.snd");

                try
                {
                    // The MmException catch must stay ahead of the general one: NAudio conversion
                    // errors are reported as an unsupported format, and every other failure is
                    // wrapped with its own message.
                    GetAudioRawFile(audioFile, audioRawTempFile);
                }
                catch (NAudio.MmException ex)
                {
                    throw new NotSupportedException("The audio format is not supported. ONLY support PCM audio.", ex);
                }
                catch (Exception ex)
                {
                    throw new Exception("Failed to convert audio to wav PCM data: " + ex.Message, ex);
                }

                var iconTempFile = Path.Combine(rootPath, "icon.png");
                Properties.Resources.music_256.Save(iconTempFile, System.Drawing.Imaging.ImageFormat.Png);

                var projectTempPath = Path.Combine(rootPath, "temp.rcproj");
                var doc = ProjectDocument.NewDocument(projectTempPath);

                var prop = doc.PropertyItems;
                prop.PackageIcon = iconTempFile;
                if (!string.IsNullOrEmpty(prop.PackageIcon))
                {
                    doc.ItemGroupNones.Add(new NoneItem(rootPath, prop.PackageIcon, null));
                }
                prop.TargetProductProfile = target;
                // The package name comes from the input file, so "engine.mp3" gives "engine".
                prop.PackageName = Path.GetFileNameWithoutExtension(this.audioFile);

                var sound = SoundComponentSource.Create(SoundComponentType.Custom) as CustomSoundComponentSource;
                // Any clips the new source starts with are removed, so the converted file is its
                // only audio.
                sound.RawAudios.Clear();
                sound.RawAudios.Add(new AudioClip(new RawAudioData(audioRawTempFile)));
                sound.WholeSegment = true;
                sound.LoopCount = 0;
                sound.LoopEnabled = true;

                var soundTempFile = Path.Combine(rootPath, "Components\\custom.xml");
                // The Components subfolder must exist before Save writes the XML into it.
                if (!Directory.Exists(Path.GetDirectoryName(soundTempFile)))
                    Directory.CreateDirectory(Path.GetDirectoryName(soundTempFile));
                sound.Save(soundTempFile);

                // The component is compiled under the item path tracks\custom, relative to the
                // project's base path.
                doc.ItemGroupCompiles.Add(new CompileItem(doc.BasePath, soundTempFile, @"tracks\custom"));

                var srcFile = doc.BuildResourceSimple();
                // An existing output file is replaced.
                File.Copy(srcFile, outputFile, true);
            }
            finally
            {
                try
                {
                    // Cleanup failures are ignored so a built package is still reported as success,
                    // and a failed build's own error is the one thrown.
                    Directory.Delete(rootPath, true);
                }
                catch (Exception) { }
            }
        }
    }
}
