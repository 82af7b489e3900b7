/*
 * Uploads a sound package to a device, one audio track at a time. The engine loop goes first,
 * after any existing engine audio is deleted. Launch, collision and horn tracks follow, and an
 * optional config block is merged in last. Each track runs the same sequence: write the license,
 * send a start message that gets a longer timeout, stream the data in 512-byte packages, then send
 * a finish message. Cancellation is checked between steps and returns quietly without an error.
 * DoAndRetry wraps the steps that may be retried, and progress is reported from 5 to 100 across
 * each track.
 */
using System;
using System.Reflection;
using System.Diagnostics;
using Common.Logging;
using Brivono.RCPlus.Protocals.Messaging;
using Brivono.RCPlus;
using Brivono.Utils;
namespace Brivono.RCPlus.Devices.EssVersion2.Messaging
{
    public class WriteAudioAction : DeviceAction
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        protected static readonly BitFormatter formatter = new BitFormatter(false);

        /// <summary>
        /// The arguments are forwarded as an array in a fixed order that the instance Execute
        /// unpacks by index: license, vehicle id, custom id, sound data, config, model.
        /// </summary>
        public static void Execute(Protocal protocal, IBackgroundWorker bw, byte[] license, byte vehicleId, byte customId, SoundData audioFile, SoundConfigFile config, DeviceModel model)
        {
            protocal.DoAction<WriteAudioAction>(bw, license, vehicleId, customId, audioFile, config, model);
        }
        
        public override void Execute(CommContext context, params object[] arguments)
        {
           
            byte[] license = arguments[0] as byte[];
            byte vehicleId = (byte)arguments[1];
            byte customId = (byte)arguments[2];
            SoundData audioFile = arguments[3] as SoundData;
            // The config may be null, in which case the config merge at the end is skipped.
            SoundConfigFile config = arguments[4] as SoundConfigFile;
            DeviceModel model = (DeviceModel)arguments[5];
            try
            {
                // The engine loop is written here, ahead of the other tracks, and its old engine
                // audio is deleted first. The switch below sends EngineLoop to the default branch,
                // so it is not written twice.
                if (audioFile.Tracks.ContainsKey(SoundComponentType.EngineLoop))
                {
                    AudioDeleteAction.DeleteEngineAudio(context, model, vehicleId);
                    AudioTrack engineTrack = new AudioTrack(audioFile.Id, audioFile.Name, audioFile.Tracks[SoundComponentType.EngineLoop].RawData);
                    WriteAudioTrack(context, license, vehicleId, AudioType.Engine, engineTrack);
                }

                if (context.CancellationPending)
                {
                    return;
                }

                foreach (var item in audioFile.Tracks)
                {
                    AudioType audioType;
                    switch (item.Key)
                    {
                        case SoundComponentType.LaunchStart:
                            audioType = AudioType.Launch;
                            break;
                        case SoundComponentType.CollisionSound:
                            audioType = AudioType.Collision;
                            break;
                        case SoundComponentType.Sound0:
                            // A custom id of 1 selects the second horn slot, and any other value
                            // selects the first.
                            if (customId == 1)
                            {
                                audioType = AudioType.Horn1;
                            }
                            else
                            {
                                audioType = AudioType.Horn0;
                            }
                            break;
                        // Components with no matching device audio type, including EngineLoop, are
                        // skipped.
                        default:
                            continue;
                    }

                    if (context.CancellationPending)
                    {
                        return;
                    }

                    AudioTrack audioTrack = new AudioTrack(audioFile.Id, audioFile.Name, item.Value.RawData);
                    WriteAudioTrack(context, license, vehicleId, audioType, audioTrack);
                }

                if (config != null)
                {
                    WriteAudioConfig(context, vehicleId, config);
                }
            }
            catch (Exception ex)
            {
                // The error is logged here and then rethrown to the caller.
                log.Error(ex);
                throw ex;
            }
            finally
            {
                // This runs on every exit, including the early cancellation returns.
                GC.Collect();
            }
        }

        void WriteAudioConfig(CommContext context, byte vehicleId, SoundConfigFile configFile)
        {
            if (configFile == null)
            {
                return;
            }
            // This is a read-modify-write. The device's current config bytes are parsed, the
            // file's settings are copied over them and the result is serialized back into the same
            // buffer. Bytes that ToBytes does not write keep the device's values.
            var readConfigData = context.LargeRead<byte[]>(new ReadAudioConfigRequestMessage(vehicleId), 5000);
            AudioConfig audioConfig = new AudioConfig();
            audioConfig.FromBytes(readConfigData, 0);
            audioConfig.CopyFrom(configFile);
            audioConfig.ToBytes(readConfigData, 0);
            context.LargeWrite(new WriteAudioConfigRequestMessage(vehicleId, readConfigData), 5000);
        }

        /// <summary>
        /// Runs the action up to retry times and stops at the first success. A DeviceException is
        /// rethrown at once with no retry. Any other exception is logged, reported at progress 0
        /// and retried. If cancellation is pending before an attempt, the method returns without
        /// throwing, even after earlier failures. After the last failed attempt it throws, wrapping
        /// the error with errorTip when one is given. Example: retry 3, with failures on attempts 1
        /// and 2 and success on attempt 3, returns normally.
        /// </summary>
        static void DoAndRetry(CommContext context, Action action, int retry = 1, string errorTip = null)
        {
            Exception lastError = null;
            for (int i = 0; i < retry; i++)
            {
                if (context.CancellationPending)
                {
                    return;
                }
                try
                {
                    action();
                    lastError = null;
                }
                catch (DeviceException ex)
                {
                    throw ex;
                }
                catch (Exception ex)
                {
                    log.ErrorFormat("Failed to do {0} times. MAX RETRY={1}", ex, i + 1, retry);
                    // i is zero-based, so the first failure reports "RETRY=0".
                    context.ReportProgress(0, "RETRY=" + i + " :" + errorTip);
                    lastError = ex;
                }
                if (lastError == null)
                {
                    break;
                }
            }
            if (lastError != null)
            {
                if (errorTip != null)
                {
                    throw new Exception(errorTip + " (" + lastError.Message + ")", lastError);
                }
                throw lastError;
            }
        }

        void WriteAudioTrack(CommContext context, byte[] license, byte vehicleId, AudioType audioType, AudioTrack track)
        {
            // Progress bands: 5 while creating the session, 10 at the start of writing, 10 to 95
            // during packages, and 100 when finished.
            context.ReportProgress(5, "Create session...");
            DoAndRetry(context, () =>
            {
                context.LargeWrite(new WriteLicenseRequestMessage(license), 5000);
            }, 3, "Failed to write license.");

            if (context.CancellationPending)
            {
                return;
            }

            DoAndRetry(context, () =>
            {
                var request = new WriteAudioStartRequestMessage(vehicleId, audioType, track.Id, (UInt32)track.Data.Length, track.Name);
                // The timeout is 20000 ms, longer than other steps, to allow the flash erase.
                context.LargeWrite(request, 5000 + 15 * 1000);
            }, 3, "Failed to erase flash.");

            if (context.CancellationPending)
            {
                return;
            }

            log.Debug("WriteAudio: Begin writing...");
            context.ReportProgress(10, "Begin writing...");
            bool isReportBandWidth = context.BandwidthVisible;
            Stopwatch stopwatch = new Stopwatch();
            long writtenBytes = 0;
            stopwatch.Start();
            // Example: 1300 bytes gives ceil(2.54) = 3 packages. The first two are full, covering
            // bytes 0 to 1023, and the third carries the 276-byte remainder padded to 512.
            int packageNum = (int)Math.Ceiling(track.Data.Length / (double)512);
            for (int partIndex = 0; partIndex < packageNum; partIndex++)
            {
                if (context.CancellationPending)
                {
                    return;
                }
                int writeLength = track.Data.Length - partIndex * 512;
                // Full packages are sent once with no retry. Only a trailing partial package goes
                // through DoAndRetry, so a track whose length is an exact multiple of 512 has no
                // retried package.
                if (writeLength >= 512)
                {
                    var request = new WriteAudioDataRequestMessage((ushort)partIndex, track.Data, partIndex * 512, 512);
                    context.LargeWrite(request, 1000);
                }
                else
                {
                    // Zero-filled, so the final package is always 512 bytes, with padding after
                    // the real data.
                    var buffer = new byte[512];
                    // WriteValues last package 
                    Array.Copy(track.Data, partIndex * 512, buffer, 0, writeLength);
                    DoAndRetry(context, () =>
                    {
                        var request = new WriteAudioDataRequestMessage((ushort)partIndex, buffer, 0, 512);
                        context.LargeWrite(request, 1000);
                    }, 3, "Failed to write audio.");
                }

                // Adds 512 for every package, including the padded last one.
                writtenBytes += 512;
                var span = stopwatch.Elapsed;
                // Progress is sent at most about every 200 ms. writtenBytes and the stopwatch are
                // reset each time, so bandwidth covers only the last window. Example: 20 packages
                // (10240 bytes) in 0.25 s gives 40 KiB/s.
                if (span.TotalMilliseconds > 200)
                {
                    string tip = null;
                    if (isReportBandWidth)
                    {
                        var bandwidth = writtenBytes / span.TotalSeconds / 1024;
                        tip = string.Format("Writing {0:0.0}%... {1:0.0}KiB/s", 100.0 * partIndex / packageNum, bandwidth);
                    }
                    else
                    {
                        tip = string.Format("Writing {0:0.0}%...", 100.0 * partIndex / packageNum);
                    }
                    // The percentage uses partIndex, the packages sent before this one, so reports
                    // stay below 95 until the finish step reports 100.
                    context.ReportProgress((int)(10 + 85.0 * partIndex / packageNum), tip);
                    writtenBytes = 0;
                    stopwatch.Restart();
                }
            }

            if (context.CancellationPending)
            {
                return;
            }

            try 
            {
                // The finish message is sent once with no retry, and a failure is logged and
                // rethrown.
                context.Request<object>(new WriteAudioFinishedRequestMessage(), 5000);
            }
            catch (Exception ex)
            {
                log.Error("WriteAudio: Failed to send WriteAudioFinished message.", ex);
                throw ex;
            }
          
            context.ReportProgress(100, "Write Finished.");
        }
    }
}
