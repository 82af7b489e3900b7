/*
 * Checks the ResBuildLite packager both in-process through ResBuilderExec.Build and as
 * ResBuildLite.exe next to the test assembly, whose standard output and exit code Run captures.
 * Each test works in its own temp folder, created by the constructor and deleted with its contents
 * by Dispose. Built packages are read back with ResourcePackage.FromZip, and the raw PCM of the
 * Custom track is turned into 16-bit samples to check its length and peak.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Brivono.RCPlus;
using NAudio.Wave;
using Xunit;

namespace ResBuildLite.Tests
{
    public class ResBuildLiteTests : IDisposable
    {
        /// <summary>
        /// The folder holding ResBuildLite.exe and TestData.
        /// </summary>
        private static readonly string BaseDir = AppDomain.CurrentDomain.BaseDirectory;
        private readonly string dir = Path.Combine(Path.GetTempPath(), "rbltest_" + Guid.NewGuid().ToString("N"));

        public ResBuildLiteTests()
        {
            Directory.CreateDirectory(this.dir);
        }

        public void Dispose()
        {
            Directory.Delete(this.dir, true);
        }

        // 0.5 s, 48 kHz stereo: a 440 Hz tone of amplitude 8000 on the left, silence on the right.
        private string MakeWav()
        {
            string file = Path.Combine(this.dir, "tone.wav");
            using (var writer = new WaveFileWriter(file, new WaveFormat(48000, 16, 2)))
            {
                // 24000 frames at 48000 per second make 0.5 s; each frame writes the left sample,
                // then the right.
                for (int i = 0; i < 24000; i++)
                {
                    // WriteSample takes a float in -1..1, so 8000 / 32768 gives a 16-bit amplitude
                    // of 8000.
                    writer.WriteSample((float)(8000 / 32768.0 * Math.Sin(2 * Math.PI * 440 * i / 48000)));
                    writer.WriteSample(0f);
                }
            }
            return file;
        }

        private static short[] Samples(byte[] pcm)
        {
            // Two bytes make one sample; an odd last byte is dropped.
            var samples = new short[pcm.Length / 2];
            Buffer.BlockCopy(pcm, 0, samples, 0, samples.Length * 2);
            return samples;
        }

        private static int Run(string args, out string output)
        {
            var psi = new ProcessStartInfo(Path.Combine(BaseDir, "ResBuildLite.exe"), args)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
            };
            using (var p = Process.Start(psi))
            {
                // All output is read before WaitForExit so that a full pipe cannot stall the child
                // process.
                output = p.StandardOutput.ReadToEnd().Trim();
                p.WaitForExit();
                return p.ExitCode;
            }
        }

        [Fact]
        public void BuildsWavThroughResBuilderExec()
        {
            string output = Path.Combine(this.dir, "out.rcx");

            string result = ResBuilderExec.Build("My tone", MakeWav(), VehicleTypes.Car | VehicleTypes.Boat, output);

            var package = ResourcePackage.FromZip(output);
            // The first space-separated word of the result is the package id in N format.
            Assert.Equal(package.Id.ToString("N"), result.Split(' ')[0]);
            var resource = (AudioResource)package.Resource;
            // The resource name is "tone", the audio file's base name, not the name argument
            // passed in.
            Assert.Equal("tone", resource.Name);
            Assert.Equal(VehicleTypes.Car | VehicleTypes.Boat, resource.ProductType);
            Assert.Equal(new[] { SoundComponentType.Custom }, resource.ComponentTypes);
            Assert.NotNull(package.GetIconImage());
            // 44.1 kHz, 16-bit mono: 0.5 s = 22050 samples; the two channels are mixed (8000 / 2).
            short[] samples = Samples(package.GetSoundData().Tracks[SoundComponentType.Custom].RawData);
            Assert.Equal(22050, samples.Length);
            Assert.InRange(samples.Max(), 3900, 4001);
        }

        [Fact]
        public void BuildsMp3OverExistingOutput()
        {
            string output = Path.Combine(this.dir, "out.rcx");
            // The old file makes sure an existing output is overwritten.
            File.WriteAllText(output, "old");

            int code = Run("name=x audio=\"" + Path.Combine(BaseDir, "TestData", "tone.mp3") + "\" target=Vehicle output=\"" + output + "\"", out string text);

            Assert.Equal(0, code);
            var package = ResourcePackage.FromZip(output);
            // The program prints "OK: " followed by the package id.
            Assert.StartsWith("OK: " + package.Id.ToString("N") + " ", text);
            // tone.mp3: 0.25 s of 440 Hz (amplitude 8000) at 44.1 kHz, plus the encoder's padding frames.
            short[] samples = Samples(package.GetSoundData().Tracks[SoundComponentType.Custom].RawData);
            Assert.InRange(samples.Length, 11025, 11025 + 3 * 1152);
            // The peak stays near 8000 because this tone is already at 44.1 kHz.
            Assert.InRange(samples.Max(), 7000, 9000);
        }

        [Theory]
        [InlineData("audio=a.wav target=Car output=o.rcx", "ERROR: Parameter name is missing.")]
        [InlineData("name=n target=Car output=o.rcx", "ERROR: Parameter audio is missing.")]
        [InlineData("name=n audio=a.wav target=Car", "ERROR: Parameter output is missing.")]
        [InlineData("name=n audio=a.wav output=o.rcx", "ERROR: Parameter target is missing.")]
        [InlineData("name=n audio=a.wav target=Submarine output=o.rcx", "ERROR: Parameter target is error, must be Vehicle or Aircraft.")]
        public void BadParameterExits4(string args, string error)
        {
            // Each missing or wrong parameter exits with 4 and prints exactly that one message
            // line.
            Assert.Equal(4, Run(args, out string text));
            Assert.Equal(error, text);
        }

        [Fact]
        public void UnreadableAudioExits5AndRaises()
        {
            string audio = Path.Combine(this.dir, "bad.wav");
            File.WriteAllText(audio, "not a wave file");
            string output = Path.Combine(this.dir, "out.rcx");

            // The executable reports a failed conversion with exit code 5.
            Assert.Equal(5, Run("name=n audio=\"" + audio + "\" target=Car output=\"" + output + "\"", out string text));
            Assert.StartsWith("ERROR: Failed to convert audio", text);
            // The library reports the same failure by throwing ResBuilderExecException.
            var ex = Assert.Throws<ResBuilderExecException>(() => ResBuilderExec.Build("n", audio, VehicleTypes.Car, output));
            Assert.StartsWith("Failed to convert audio", ex.Message);
            // Neither run leaves an output file.
            Assert.False(File.Exists(output));
        }
    }
}
