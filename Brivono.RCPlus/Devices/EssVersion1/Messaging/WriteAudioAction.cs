/*
 * Uploads the tracks of a SoundData to the device. Execute writes the Level1 track as the Standard
 * type first, then maps Level2, Level3 and Care to Break, Valve and Special and writes each; other
 * track kinds are skipped. Every write runs the same steps on one CommContext: send the license,
 * send a type-specific start message with the track size, stream the data in numbered 512-byte
 * blocks, send the matching finish message, then write the track name. Progress climbs from 5
 * through the 10 to 95 band to 100, and cancellation returns early without the finish or name
 * steps.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

using System.Reflection;

using Common.Logging;

using Brivono.Utils;

using Brivono.RCPlus.Protocals.Messaging;
namespace Brivono.RCPlus.Devices.EssVersion1.Messaging
{
    public class WriteAudioAction : DeviceAction
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Shared formatter that writes each block number into a packet.
        /// </summary>
        private static readonly BitFormatter formatter = new BitFormatter(false);

        /// <summary>
        /// Entry point: passes license and audio to protocal.DoAction in the order the override
        /// below reads them back.
        /// </summary>
        public static void Execute(Protocal protocal, IBackgroundWorker bw, byte[] license, SoundData audioFile)
        {
            protocal.DoAction<WriteAudioAction>(bw, license, audioFile);
        }

        public override void Execute(CommContext context, params object[] arguments)
        {
            //arg0 : license -> byte[]
            //arg1 : audio -> SoundData
            byte[] license = arguments[0] as byte[];
            // The as casts yield null for a wrongly typed argument; a null audio then fails at the
            // first Tracks access.
            SoundData audio = arguments[1] as SoundData;

            try
            {
                // Level1 goes first, as the Standard type, before the other tracks.
                if (audio.Tracks.ContainsKey(SoundComponentType.Level1))
                {
                    AudioTrack gpsAudio = new AudioTrack(audio.Id, audio.Name, audio.Tracks[SoundComponentType.Level1].RawData);
                    WriteAudioInternal(context, license, AudioType.Standard, gpsAudio);
                }
                
                foreach (KeyValuePair<SoundComponentType, SoundComponent> item in audio.Tracks)
                {
                    AudioType type;
                    switch (item.Key)
                    {
                        case SoundComponentType.Level2:
                            type = AudioType.Break;
                            break;
                        case SoundComponentType.Level3:
                            type = AudioType.Valve;
                            break;
                        case SoundComponentType.Care:
                            type = AudioType.Special;
                            break;
                        // Level1 also lands here, so the Standard track written above is not sent
                        // a second time.
                        default:
                            continue;
                    }

                    AudioTrack track = new AudioTrack(audio.Id, audio.Name, item.Value.RawData);
                    WriteAudioInternal(context, license, type, track);
                }
            }
            finally
            {
                GC.Collect();
            }
        }

        /// <summary>
        /// Writes one track as the given audio type through a fixed handshake; every step must
        /// succeed before the next, and any failure aborts the track with an exception.
        /// </summary>
        private void WriteAudioInternal(CommContext context, byte[] license, AudioType audioType, AudioTrack track)
        {
            var isUart = context.IsUART;
            var buffer = new byte[2048];
            var packet = new byte[2048];
            // 1. Initiate session
            context.ReportProgress(5, "Create session...");
            try
            {
                // Step 1 sends the license; only a WriteLicenseResponseMessage lets the upload
                // continue.
                var reqMsg = new WriteLicenseRequestMessage(license);
                var resp = context.Request(RequestType.Write, reqMsg, 5000);
                if (!(resp is WriteLicenseResponseMessage))
                {
                    throw new Exception("Response Error: RESP=" + resp?.Id);
                }
            }
            catch (DeviceException e)
            {
                // DeviceException passes through unchanged so callers can still catch it by type;
                // any other failure is wrapped with an "Error:" prefix.
                throw e;
            }
            catch (Exception e)
            {
                throw new Exception("Error: " + e.Message, e);
            }

            // 2. Send write-start message
            try
            {
                // The start message receives (id, size) pairs; here there is exactly one, the
                // track with its byte length.
                var trackSizes = new Dictionary<Guid, UInt32>();
                trackSizes.Add(track.Id, (UInt32)track.Data.Length);
                RequestMessage reqMsg = null;
                var sizes = trackSizes.ToArray();      // force order
                switch (audioType)
                {
                    case AudioType.Standard:
                        reqMsg = new WriteAudioStartRequestMessage(sizes);
                        break;
                    case AudioType.Special:
                        reqMsg = new WriteSpecialAudioStartRequestMessage(sizes);
                        break;
                    case AudioType.Break:
                        reqMsg = new WriteBreakAudioStartRequestMessage(sizes);
                        break;
                    case AudioType.Valve:
                        reqMsg = new WriteValveAudioStartRequestMessage(sizes);
                        break;
                }

                Type successRespType = null;
                switch (audioType)
                {
                    case AudioType.Standard:
                        successRespType = typeof(WriteAudioStartResponseMessage);
                        break;
                    case AudioType.Special:
                        successRespType = typeof(WriteSpecialAudioStartResponseMessage);
                        break;
                    case AudioType.Break:
                        successRespType = typeof(WriteBreakAudioStartResponseMessage);
                        break;
                    case AudioType.Valve:
                        successRespType = typeof(WriteValveAudioStartResponseMessage);
                        break;
                }

                // The start step waits up to 20000, four times the 5000 given to the other control
                // messages.
                var resp = context.Request(RequestType.Write, reqMsg, 20000);
                // An exact type comparison, so a subclass of the expected response would count as
                // an error, unlike the is checks elsewhere.
                if (resp == null || resp.GetType() != successRespType)
                {
                    throw new Exception("Response Error: RESP=" + resp?.Id);
                }
            }
            catch (Exception e)
            {
                log.Error("WriteAudio: 发送开始写指令时出错。", e);
                throw e;
            }

            // 3. Write data
            log.Debug("WriteAudio: 开始写入...");
            context.ReportProgress(10, "Begin writing...");
            // Picks the message ID that begins every data packet for this audio type.
            MessageIds dataSendId = 0;
            switch (audioType)
            {
                case AudioType.Standard:
                    dataSendId = MessageIds.WriteAudioMessageId_AudioData;
                    break;
                case AudioType.Special:
                    dataSendId = MessageIds.WriteSpecialAudioMessageId_AudioData;
                    break;
                case AudioType.Break:
                    dataSendId = MessageIds.WriteBreakAudioMessageId_AudioData;
                    break;
                case AudioType.Valve:
                    dataSendId = MessageIds.WriteValveAudioMessageId_AudioData;
                    break;
            }

            // Over UART each packet carries one block and waits 300; otherwise three blocks share
            // a packet with a 20000 timeout.
            int blockPerPacket = isUart ? 1 : 3;
            int dataSendTimeout = isUart ? 300 : 20000;

            bool bandwidthVisible = context.BandwidthVisible;
            Stopwatch packetTimer = new Stopwatch();
            long bytesSend = 0;

            packetTimer.Start();
            // Ceiling division by 512: a 1300-byte track gives 3 blocks of 512, 512 and 276 bytes.
            int totalBlocks = (int)Math.Ceiling((double)track.Data.Length / 512);
            // block advances inside the packet loop, by blockPerPacket per packet, so the loop
            // header has no increment.
            for (int block = 0; block < totalBlocks; )
            {
                if (context.CancellationPending)
                {
                    return;
                }

                // Packet layout: one ID byte, then blockPerPacket slots of block number plus 512
                // data bytes; with a two-byte number, three slots fill 1 + 3 × 514 = 1543 bytes of
                // the 2048-byte array.
                int offset = 0;

                packet[offset] = (byte)dataSendId;
                offset += 1;

                for (int blockInPack = 0; blockInPack < blockPerPacket; blockInPack++)
                {
                    // Once the data runs out, remaining slots get block number -1 and keep 512
                    // bytes of whatever the array held, so every packet has the same length. For
                    // example, 4 blocks at 3 per packet send blocks 0 to 2, then block 3 followed
                    // by two -1 slots.
                    if (block >= totalBlocks)
                    {
                        offset += formatter.FormatInt16(packet, offset, -1);
                        offset += 512;
                    }
                    else
                    {
                        offset += formatter.FormatInt16(packet, offset, (short)block);
                        // The final block copies only what remains, 276 bytes for the 1300-byte
                        // example, and the rest of its slot is left as it was.
                        Array.Copy(track.Data, block * 512, packet, offset, Math.Min(512, track.Data.Length - block * 512));
                        offset += 512;
                    }

                    block++;
                }

                int dataLen = offset;
                Exception lastError = null;
                // With a bound of 1 the packet is sent once; a failure is held in lastError and
                // rethrown after the loop.
                for (int retry = 0; retry < 1; retry++)
                {
                    try
                    {
                        int timeout = 0;
                        // block has already moved past this packet's blocks, so block <= 1 holds
                        // only for the first UART packet, which gets 1000 instead of 300.
                        if (isUart && block <= 1)
                        {
                            timeout = 1000;
                        }
                        else
                        {
                            timeout = dataSendTimeout;
                        }

                        context.RequestLargeWrite(packet, dataLen, timeout);
                        lastError = null;
                    }
                    catch (Exception e)
                    {
                        lastError = e;
                        continue;
                    }
                    break;
                }

                if (lastError != null)
                {
                    throw lastError;
                }

                if (buffer[0] == (byte)MessageIds.ERROR_CMD)
                {
                    int nack = (buffer[1] * 256) + buffer[2];
                    throw new Exception("Transmission error: " + nack);
                }

                // bytesSend counts whole packets, ID and block numbers included, so the rate shown
                // is slightly above the audio payload rate.
                bytesSend += dataLen;
                var elapsed = packetTimer.Elapsed;
                // Progress is reported only after more than 200 ms have passed and is scaled into
                // the 10 to 95 band: block 50 of 100 reports 10 + 42.5, truncated to 52. Both the
                // byte count and the timer reset, so the KiB/s figure covers only the last window.
                if (elapsed.TotalMilliseconds > 200)
                {
                    string message = null;
                    if (bandwidthVisible)
                    {
                        var kps = (bytesSend / elapsed.TotalSeconds) / 1024;
                        message = String.Format("Writing {0:0.0}%... {1:0.0}KiB/s", 100d * block / totalBlocks, kps);
                    }
                    else
                    {
                        message = String.Format("Writing {0:0.0}%...", 100d * block / totalBlocks);
                    }
                    context.ReportProgress((int)(10 + (85d * block / totalBlocks)), message);
                    bytesSend = 0;
                    packetTimer.Restart();
                }
            }

            // Cancellation returns without the finish or name steps and without reporting 100.
            if (context.CancellationPending)
            {
                return;
            }

            // 4. Send write-finish message.
            try
            {
                // Step 4 mirrors step 2, pairing the audio type with its finish request and
                // expected reply.
                RequestMessage reqFinishMsg = null;
                switch (audioType)
                {
                    case AudioType.Standard:
                        reqFinishMsg = new WriteAudioFinishedRequestMessage();
                        break;
                    case AudioType.Special:
                        reqFinishMsg = new WriteSpecialAudioFinishedRequestMessage();
                        break;
                    case AudioType.Break:
                        reqFinishMsg = new WriteBreakAudioFinishedRequestMessage();
                        break;
                    case AudioType.Valve:
                        reqFinishMsg = new WriteValveAudioFinishedRequestMessage();
                        break;
                }

                Type successRespType = null;
                switch (audioType)
                {
                    case AudioType.Standard:
                        successRespType = typeof(WriteAudioFinishedResponseMessage);
                        break;
                    case AudioType.Special:
                        successRespType = typeof(WriteSpecialAudioFinishedResponseMessage);
                        break;
                    case AudioType.Break:
                        successRespType = typeof(WriteBreakAudioFinishedResponseMessage);
                        break;
                    case AudioType.Valve:
                        successRespType = typeof(WriteValveAudioFinishedResponseMessage);
                        break;
                }

                // The finish message goes as a Bench request with a 5000 timeout, while the start
                // message used Write.
                var resp = context.Request(RequestType.Bench, reqFinishMsg, 5000);
                if (resp == null || resp.GetType() != successRespType)
                {
                    throw new Exception("Response Error: RESP=" + resp?.Id);
                }
            }
            catch (Exception e)
            {
                log.Error("WriteAudio: 发送完成写指令时出错。", e);
                throw e;
            }

            // 5. Write audio name
            try
            {
                // Only TimeoutException is retried; tryCnt++ < 3 allows three retries, four
                // attempts in all, and any other exception goes straight to the outer catch.
                int tryCnt = 0;
                while (true)
                {
                    try
                    {
                        byte idx = 1;       // Audio no.(1~4)
                        var reqMsg = new WriteAudioInfoRequestMessage(audioType, idx, track.Name);
                        var resp = context.Request(RequestType.Write, reqMsg, 5000);
                        if (!(resp is WriteAudioInfoResponseMessage))
                        {
                            throw new Exception("Response Error: RESP=" + resp?.Id);
                        }
                        break;      // Write successfully, break the retry loop.
                    }
                    catch (TimeoutException e)
                    {
                        if (tryCnt++ < 3) continue;     // Retry 3 times if timeout.
                        else throw e;                   // Raise exception if reach max retry times.
                    }
                }
            }
            catch (Exception e)
            {
                log.Error("WriteAudio: 发送写音源名称指令时出错。", e);
                throw e;
            }

            // 6. write finished
            context.ReportProgress(100, "Write Finished.");
        }
    }
}
