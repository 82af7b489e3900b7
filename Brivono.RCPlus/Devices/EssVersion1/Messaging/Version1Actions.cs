/*
 * Exposes the device's configuration, audio, system and bench operations as synchronous calls.
 * Each public method hands a callback and its arguments to the shared Protocal's Execute. The
 * callback gets a CommContext, unboxes its arguments by position, and sends one request with a
 * request type (Read, Write or Bench) and a timeout. It then checks that the reply is the expected
 * response class and extracts the result. The audio methods let exceptions pass unchanged, while
 * the rest wrap them in a new Exception that keeps the original as InnerException; every callback
 * that sends a request ends in a finally block that drops local references and forces a garbage
 * collection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

using Common.Logging;

using Brivono.RCPlus.Protocals.Messaging;
namespace Brivono.RCPlus.Devices.EssVersion1.Messaging
{
    public class Version1Actions
    {
        /// <summary>
        /// Class-wide logger; in this class it is written only when reading the audio list fails.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Shared protocol object set once by the constructor; every public operation, including
        /// the firmware write, runs through it.
        /// </summary>
        private readonly Protocal protocal;

        public Version1Actions(Protocal protocal)
        {
            this.protocal = protocal;
        }

        /// <summary>
        /// Delegates the whole firmware upload to WriteFirmwareAction, passing the same protocal
        /// and the progress worker.
        /// </summary>
        public void WriteFirmwareFileToDevice(IBackgroundWorker bw, byte[] firmware)
        {
            WriteFirmwareAction.Execute(protocal, bw, firmware);
        }

        /// <summary>
        /// Reads the GUID and name of the audio entry of one type; the type travels boxed as the
        /// single callback argument.
        /// </summary>
        public SoundComponentItem ReadAudioGuid(AudioType audioType)
        {
            return protocal.Execute<SoundComponentItem>(new Protocal.ExecuteCallback<SoundComponentItem>(ReadAudioGuidInternal), audioType);
        }

        /// <summary>
        /// Matches the ExecuteCallback signature: unboxes arguments[0] as AudioType and forwards to
        /// the typed overload, so the first argument must be a boxed AudioType or the cast throws
        /// InvalidCastException.
        /// </summary>
        private SoundComponentItem ReadAudioGuidInternal(CommContext context, params object[] arguments)
        {
            return ReadAudioGuidInternal(context, (AudioType)arguments[0]);
        }

        /// <summary>
        /// Sends one Read request with a 5000 timeout and builds a SoundComponentItem from the
        /// reply's GUID and name; a reply of any other class raises an exception naming its Id, and
        /// nothing here wraps or catches it.
        /// </summary>
        private SoundComponentItem ReadAudioGuidInternal(CommContext context, AudioType audioType)
        {
            SoundComponentItem audio = null;

            ReadAudioInfoRequestMessage request = null;
            AbstractResponseMessage resp = null;

            try
            {
                // The second argument is always 1 here, the same value WriteAudioAction passes to
                // WriteAudioInfoRequestMessage when it writes a track name.
                request = new ReadAudioInfoRequestMessage(audioType, 1);

                resp = context.Request(RequestType.Read, request, 5000);
                if (!(resp is ReadAudioInfoResponseMessage))
                {
                    throw new Exception("Read audio id error : " + resp.Id);
                }

                ReadAudioInfoResponseMessage ackMessage = resp as ReadAudioInfoResponseMessage;
                audio = new SoundComponentItem(ackMessage.AudioGuid, audioType, ackMessage.AudioName);

                // Drops the local references before the forced collection in finally; the returned
                // item stays reachable through audio.
                ackMessage = null;
            }
            finally
            {
                request = null;
                resp = null;

                // finally runs on success and on failure, so every call ends with a full blocking
                // collection.
                GC.Collect();
            }

            return audio;
        }

        /// <summary>
        /// Reads one entry per audio type that SoundDevice reports as supported for the model;
        /// model and vehicleId are boxed in that order.
        /// </summary>
        public SoundComponentItem[] ReadAudioList(DeviceModel model, byte vehicleId)
        {
            return protocal.Execute<SoundComponentItem[]>(new Protocal.ExecuteCallback<SoundComponentItem[]>(ReadAudioListInternal), model, vehicleId);
        }

        /// <summary>
        /// Returns an array with one item per supported type, in the order GetSupportedTypes yields
        /// them, all read within the same CommContext.
        /// </summary>
        private SoundComponentItem[] ReadAudioListInternal(CommContext context, params object[] arguments)
        {
            var model = (DeviceModel)arguments[0];
            // The public wrapper's byte parameter guarantees a boxed byte, which this unboxing
            // cast requires; a boxed int would throw InvalidCastException.
            var vehicleId = (byte)arguments[1];

            List<SoundComponentItem> soundList = new List<SoundComponentItem>();
            foreach (var audioType in SoundDevice.GetSupportedTypes(model))
            {
                SoundComponentItem item = null;
                try
                {
                    item = ReadAudioGuidInternal(context, audioType);
                }
                catch (Exception e)
                {
                    // A failure on any one type is logged and propagated, so the caller gets no
                    // partial list.
                    log.Error("Read audio list error.", e);
                    throw e;
                }

                // Normalizes a missing item, an empty GUID or an empty name to a placeholder with
                // Guid.Empty and a null name. For example, a reply with a valid GUID but an empty
                // name becomes (Guid.Empty, type, null), so callers need only test the Id.
                if (item == null || item.Id == Guid.Empty || string.IsNullOrEmpty(item.Name))
                {
                    item = new SoundComponentItem(Guid.Empty, audioType, null);
                }

                soundList.Add(item);
            }

            return soundList.ToArray();
        }

        /// <summary>
        /// Parses the raw configuration bytes of one slot into a new T starting at offset 0; the
        /// index check in ReadAudioConfigRaw throws before any device traffic.
        /// </summary>
        public T ReadAudioConfig<T>(int audioIndex)
            where T : IAudioConfig, new()
        {
            byte[] audioBytes = ReadAudioConfigRaw(audioIndex);

            T newConfig = new T();
            newConfig.FromBytes(audioBytes, 0);

            return newConfig;
        }

        public byte[] ReadAudioConfigRaw(int audioIndex)
        {
            // Four slots are addressable, 0 to 3; the callback shifts them to 1 to 4 before
            // sending.
            if (audioIndex < 0 || audioIndex > 3)
                throw new ArgumentOutOfRangeException("audioIndex", "audioIndex must be 0-3.");

            return protocal.Execute<byte[]>(new Protocal.ExecuteCallback<byte[]>(ReadAudioConfigInternal), audioIndex);
        }

        private byte[] ReadAudioConfigInternal(CommContext context, params object[] arguments)
        {
            byte[] config = null;

            RequestMessage reqMsg = null;

            try
            {
                // Shifts the zero-based index to the one-based value sent to the device:
                // audioIndex 2 is sent as 3. The unboxing cast needs an int, which
                // ReadAudioConfigRaw supplies.
                reqMsg = new ReadAudioConfigRequestMessage((byte)((int)arguments[0] + 1));

                AbstractResponseMessage resp = context.Request(RequestType.Read, reqMsg, 5000);
                if (!(resp is ReadAudioConfigResponseMessage))
                {
                    throw new Exception("Response Error.");
                }

                // The response's Config array becomes the method's result.
                config = (resp as ReadAudioConfigResponseMessage).Config;
            }
            finally
            {
                reqMsg = null;

                GC.Collect();
            }

            return config;
        }

        /// <summary>
        /// Validates the slot like the read path, then performs a read-modify-write of that slot's
        /// configuration bytes.
        /// </summary>
        public void WriteAudioConfig(IAudioConfig config, int audioIndex)
        {
            if (audioIndex < 0 || audioIndex > 3)
                throw new ArgumentOutOfRangeException("audioIndex", "audioIndex must be 0-3.");

            protocal.Execute(new Protocal.ExecuteCallback(WriteAudioConfigInternal), config, audioIndex);
        }

        private void WriteAudioConfigInternal(CommContext context, params object[] arguments)
        {
            RequestMessage requestMessage = null;

            try
            {
                // Unboxes config and index inside the try, so a wrong argument type still reaches
                // finally; the index is shifted to one-based as in the read path.
                IAudioConfig configUI = (IAudioConfig)arguments[0];
                byte index = (byte)(((int)arguments[1]) + 1);

                requestMessage = new ReadAudioConfigRequestMessage(index);

                // Fetches the slot's current bytes first; a reply of the wrong class stops here,
                // before anything is written.
                AbstractResponseMessage resp = context.Request(RequestType.Read, requestMessage, 5000);
                if (!(resp is ReadAudioConfigResponseMessage))
                {
                    throw new Exception("Error Response.");
                }

                byte[] volConfigBytes = (resp as ReadAudioConfigResponseMessage).Config;
                // ToBytes writes into the buffer just read, so any bytes it leaves untouched go
                // back to the device exactly as it reported them.
                configUI.ToBytes(volConfigBytes, 0);

                // The write carries the same one-based index as the read, so both steps address
                // one slot.
                requestMessage = new WriteAudioConfigRequestMessage(index, volConfigBytes);
                resp = context.Request(RequestType.Write, requestMessage, 5000);
                if (!(resp is WriteAudioConfigResponseMessage))
                {
                    throw new Exception("Error Response.");
                }
            }
            finally
            {
                requestMessage = null;

                GC.Collect();
            }
        }

        /// <summary>
        /// Reads the system configuration block and parses it into T; returns default(T) when T's
        /// parser throws NotSupportedException.
        /// </summary>
        public T ReadConfig<T>()
            where T : IDeviceConfig, new()
        {
            return protocal.Execute<T>(new Protocal.ExecuteCallback<T>(ReadConfigInternal<T>));
        }

        private T ReadConfigInternal<T>(CommContext context, params object[] arguments)
            where T : IDeviceConfig, new()
        {
            AbstractRequestMessage requestMessage = null;
            AbstractResponseMessage resp = null;

            try
            {
                requestMessage = new ReadSystemConfigRequestMessage();
                resp = context.Request(RequestType.Read, requestMessage, 5000);
                if (!(resp is ReadSystemConfigResponseMessage))
                {
                    throw new Exception("Response Error: RESP=" + resp.Id);
                }

                byte[] systemConfig = (resp as ReadSystemConfigResponseMessage).SystemInfo;

                // NotSupportedException from FromBytes is the one failure turned into a result,
                // default(T), which is null for a reference type; any other exception, from the
                // request or the parser, is wrapped by the outer catch with a prefix.
                try
                {
                    T deviceConfig = new T();
                    deviceConfig.FromBytes(systemConfig, 0);

                    return deviceConfig;
                }
                catch (NotSupportedException)
                {
                    return default(T);
                }
            }
            catch (Exception e)
            {
                throw new Exception("Read system configuration error. " + e.Message, e);
            }
            finally
            {
                requestMessage = null;
                resp = null;

                GC.Collect();
            }
        }

        /// <summary>
        /// Passes version then systemInfo; the callback reads them back by position, so this order
        /// must match its casts.
        /// </summary>
        public void WriteConfig(DeviceConfigVersion version, IDeviceConfig systemInfo)
        {
            protocal.Execute(new Protocal.ExecuteCallback(WriteConfigInternal), version, systemInfo);
        }

        private void WriteConfigInternal(CommContext context, params object[] arguments)
        {
            AbstractRequestMessage requestMessage = null;
            AbstractResponseMessage resp = null;

            // These casts sit before the try, so a wrong argument type surfaces as a bare
            // InvalidCastException instead of the wrapped "Error:" exception.
            DeviceConfigVersion version = (DeviceConfigVersion)arguments[0];
            IDeviceConfig systemInfo = (IDeviceConfig)arguments[1];

            try
            {
                requestMessage = new WriteSystemConfigRequestMessage(version, systemInfo);
                resp = context.Request(RequestType.Write, requestMessage, 5000);
                if (!(resp is WriteSystemConfigResponseMessage))
                {
                    throw new Exception("Response Error: RESP=" + resp.Id);
                }
            }
            catch (Exception e)
            {
                // Wrapping turns every failure, timeouts included, into a plain Exception; callers
                // that need the original type must inspect InnerException.
                throw new Exception("Error: " + e.Message, e);
            }
            finally
            {
                requestMessage = null;
                resp = null;

                GC.Collect();
            }
        }

        /// <summary>
        /// Reads the device's system identifiers: ProductId, DeviceISN, RegionId and the bootloader
        /// and hardware versions.
        /// </summary>
        public DeviceSystemInfo GetSystemInfo()
        {
            return protocal.Execute<DeviceSystemInfo>(new Protocal.ExecuteCallback<DeviceSystemInfo>(GetSystemInfoInternal));
        }

        private DeviceSystemInfo GetSystemInfoInternal(CommContext context, params object[] arguments)
        {
            AbstractRequestMessage requestMessage = null;
            AbstractResponseMessage resp = null;
            try
            {
                requestMessage = new ReadSystemInfoRequestMessage();
                resp = context.Request(RequestType.Read, requestMessage, 5000);
                if (!(resp is ReadSystemInfoResponseMessage))
                {
                    throw new Exception("Response Error: RESP=" + resp.Id);
                }

                DeviceSystemInfo ackContent = (resp as ReadSystemInfoResponseMessage).Information;
                // A reply with no parsed Information yields null rather than an exception.
                if (ackContent == null)
                {
                    return null;
                }
                // Returns a new DeviceSystemInfo built from five of the reply's fields instead of
                // handing out the reply's own object.
                return new DeviceSystemInfo(ackContent.ProductId, ackContent.DeviceISN, ackContent.RegionId, ackContent.BootloaderVersion, ackContent.HardwareVersion);
            }
            catch (Exception e)
            {
                throw new Exception("Error: " + e.Message, e);
            }
            finally
            {
                requestMessage = null;
                resp = null;

                GC.Collect();
            }
        }

        /// <summary>
        /// Reads the firmware information record; the reply's Information object is returned as is.
        /// </summary>
        public FirmwareInfo GetFirmwareInfo()
        {
            return protocal.Execute<FirmwareInfo>(new Protocal.ExecuteCallback<FirmwareInfo>(GetFirmwareInfoInternal));
        }

        private FirmwareInfo GetFirmwareInfoInternal(CommContext context, params object[] arguments)
        {
            AbstractRequestMessage requestMessage = null;
            AbstractResponseMessage resp = null;
            try
            {
                requestMessage = new ReadFirmwareInfoRequestMessage();
                resp = context.Request(RequestType.Read, requestMessage, 5000);
                if (!(resp is ReadFirmwareInfoResponseMessage))
                {
                    throw new Exception("Response Error: RESP=" + resp.Id);
                }

                return (resp as ReadFirmwareInfoResponseMessage).Information;
            }
            catch (Exception e)
            {
                throw new Exception("Error: " + e.Message, e);
            }
            finally
            {
                requestMessage = null;
                resp = null;

                GC.Collect();
            }
        }

        /// <summary>
        /// Sends RunToApplicationRequestMessage as a Bench request with a timeout of 1000, shorter
        /// than the 5000 used by most other requests; success is only that the matching response
        /// class comes back.
        /// </summary>
        public void RunToApplication()
        {
            protocal.Execute(new Protocal.ExecuteCallback(RunToApplicationInternal));
        }

        private void RunToApplicationInternal(CommContext context, params object[] arguments)
        {
            AbstractRequestMessage requestMessage = null;
            AbstractResponseMessage resp = null;
            try
            {
                requestMessage = new RunToApplicationRequestMessage();
                resp = context.Request(RequestType.Bench, requestMessage, 1000);
                if (!(resp is RunToApplicationResponseMessage))
                {
                    throw new Exception("Response Error: RESP=" + resp.Id);
                }
            }
            catch (Exception e)
            {
                throw new Exception("Error: " + e.Message, e);
            }
            finally
            {
                requestMessage = null;
                resp = null;

                GC.Collect();
            }
        }

        /// <summary>
        /// Same shape as RunToApplication: a Bench request with a 1000 timeout whose only success
        /// test is the reply's class.
        /// </summary>
        public void RunToBootLoader()
        {
            protocal.Execute(new Protocal.ExecuteCallback(RunToBootLoaderInternal));
        }

        private void RunToBootLoaderInternal(CommContext context, params object[] arguments)
        {
            AbstractRequestMessage requestMessage = null;
            AbstractResponseMessage resp = null;
            try
            {
                requestMessage = new RunToBootLoaderRequestMessage();
                resp = context.Request(RequestType.Bench, requestMessage, 1000);
                if (!(resp is RunToBootLoaderResponseMessage))
                {
                    throw new Exception("Response Error: RESP=" + resp.Id);
                }
            }
            catch (Exception e)
            {
                throw new Exception("Error: " + e.Message, e);
            }
            finally
            {
                requestMessage = null;
                resp = null;

                GC.Collect();
            }
        }

        /// <summary>
        /// Returns the PWM value the device reports for channelId; the byte is boxed and unboxed
        /// with a matching byte cast.
        /// </summary>
        public ushort GetThrottlePosition(byte channelId)
        {
            return protocal.Execute<ushort>(new Protocal.ExecuteCallback<ushort>(GetThrottlePositionInternal), channelId);
        }

        private ushort GetThrottlePositionInternal(CommContext context, params object[] arguments)
        {
            AbstractRequestMessage requestMessage = null;
            AbstractResponseMessage resp = null;
            try
            {
                requestMessage = new GetThrottlePositionRequestMessage((byte)arguments[0]);
                resp = context.Request(RequestType.Bench, requestMessage, 5000);
                if (!(resp is GetThrottlePositionResponseMessage))
                {
                    throw new Exception("Response Error: RESP=" + resp.Id);
                }

                return (resp as GetThrottlePositionResponseMessage).PWM;
            }
            catch (Exception e)
            {
                throw new Exception("Error: " + e.Message, e);
            }
            finally
            {
                requestMessage = null;
                resp = null;

                GC.Collect();
            }
        }

        /// <summary>
        /// Sends the flag as a Bench request; nothing is returned, so success means only that the
        /// matching response class came back.
        /// </summary>
        public void SetStorageWriteProtected(bool writeProtected)
        {
            protocal.Execute(new Protocal.ExecuteCallback(SetStorageWriteProtectedInternal), writeProtected);
        }

        private void SetStorageWriteProtectedInternal(CommContext context, params object[] arguments)
        {
            AbstractRequestMessage requestMessage = null;
            AbstractResponseMessage resp = null;
            // Unboxed before the try, so a non-bool argument throws InvalidCastException
            // unwrapped.
            bool writeProtected = (bool)arguments[0];
            try
            {
                requestMessage = new SetStorageWriteProtectedRequestMessage(writeProtected);
                resp = context.Request(RequestType.Bench, requestMessage, 5000);
                if (!(resp is SetStorageWriteProtectedResponseMessage))
                {
                    throw new Exception("Response Error: RESP=" + resp.Id);
                }
            }
            catch (Exception e)
            {
                throw new Exception("Error: " + e.Message, e);
            }
            finally
            {
                requestMessage = null;
                resp = null;

                GC.Collect();
            }
        }

        /// <summary>
        /// Reads the flag back from the reply's WriteProtected field, using the Bench request type
        /// with a 5000 timeout.
        /// </summary>
        public bool GetStorageWriteProtected()
        {
            return protocal.Execute<bool>(new Protocal.ExecuteCallback<bool>(GetStorageWriteProtectedInternal));
        }

        private bool GetStorageWriteProtectedInternal(CommContext context, params object[] arguments)
        {
            AbstractRequestMessage requestMessage = null;
            AbstractResponseMessage resp = null;
            try
            {
                requestMessage = new GetStorageWriteProtectedRequestMessage();
                resp = context.Request(RequestType.Bench, requestMessage, 5000);
                if (!(resp is GetStorageWriteProtectedResponseMessage))
                {
                    throw new Exception("Response Error: RESP=" + resp.Id);
                }

                return (resp as GetStorageWriteProtectedResponseMessage).WriteProtected;
            }
            catch (Exception e)
            {
                throw new Exception("Error: " + e.Message, e);
            }
            finally
            {
                requestMessage = null;
                resp = null;

                GC.Collect();
            }
        }

        /// <summary>
        /// Reads hardware information with a Bench request, unlike GetSystemInfo and
        /// GetFirmwareInfo, which use Read.
        /// </summary>
        public HardwareInfo GetHardwareInfo()
        {
            return protocal.Execute<HardwareInfo>(new Protocal.ExecuteCallback<HardwareInfo>(GetHardwareInfoInternal));
        }

        private HardwareInfo GetHardwareInfoInternal(CommContext context, params object[] arguments)
        {
            AbstractRequestMessage requestMessage = null;
            AbstractResponseMessage resp = null;
            try
            {
                requestMessage = new ReadHardwareInfoRequestMessage();
                resp = context.Request(RequestType.Bench, requestMessage, 5000);
                if (!(resp is ReadHardwareInfoResponseMessage))
                {
                    throw new Exception("Response Error: RESP=" + resp.Id);
                }

                return (resp as ReadHardwareInfoResponseMessage).Information;
            }
            catch (Exception e)
            {
                throw new Exception("Error: " + e.Message, e);
            }
            finally
            {
                requestMessage = null;
                resp = null;

                GC.Collect();
            }
        }

        /// <summary>
        /// Writes the device information record; the device can refuse through the reply's
        /// ResultCode, which surfaces as an exception.
        /// </summary>
        public void WriteDeviceInfo(DeviceInfo information)
        {
            protocal.Execute(new Protocal.ExecuteCallback(WriteDeviceInfoInternal), information);
        }

        private void WriteDeviceInfoInternal(CommContext context, params object[] arguments)
        {
            AbstractRequestMessage requestMessage = null;
            AbstractResponseMessage resp = null;

            DeviceInfo information = (DeviceInfo)arguments[0];

            try
            {
                requestMessage = new WriteDeviceInfoRequestMessage(information);
                resp = context.Request(RequestType.Write, requestMessage, 5000);
                if (!(resp is WriteDeviceInfoResponseMessage))
                {
                    throw new Exception("Response Error: RESP=" + resp.Id);
                }

                // ResultCode 0 means refusal and is reported as a read-only channel code; any
                // nonzero code counts as success. The thrown exception is itself caught below and
                // wrapped again with the "Error:" prefix.
                if ((resp as WriteDeviceInfoResponseMessage).ResultCode == 0)
                {
                    throw new Exception("Channel Code is READONLY, can NOT be modified.");
                }
            }
            catch (Exception e)
            {
                throw new Exception("Error: " + e.Message, e);
            }
            finally
            {
                requestMessage = null;
                resp = null;

                GC.Collect();
            }
        }
    }
}
