/*
 * Uploads a firmware image to the device in three phases: a start request carrying the image
 * length, then 512-byte data packets numbered from 0, then a finish request. The static Execute
 * hands the image to protocal.DoAction, and the instance Execute receives it as arguments[0].
 * Progress is reported at 5 and 10, then rises to 95 as packets go out. Cancellation is checked
 * before each packet and returns without sending the finish request.
 */
using System;
using Common.Logging;
using Brivono.RCPlus.Protocals.Messaging;
using System.IO;
using Brivono.Utils;

namespace Brivono.RCPlus.Devices.EssVersion1.Messaging
{
    public class WriteFirmwareAction : DeviceAction
    {
        static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType);

        static readonly BitFormatter formatter = new BitFormatter(false);

        public static void Execute(Protocal protocal, IBackgroundWorker bw, byte[] firmware)
        {
            protocal.DoAction<WriteFirmwareAction>(bw, firmware);
        }

        public override void Execute(CommContext context, params object[] arguments)
        {
            byte[] firmware = (byte[])arguments[0];
             AbstractRequestMessage request=null;
            try
            {
                context.ReportProgress(5, "Create session...");
                Stream stream = new MemoryStream(firmware);
                request = new WriteFirmwareStartRequestMessage((uint)firmware.Length);
                // Start and finish replies are checked only for their type; a null or different
                // reply throws.
                AbstractResponseMessage response = context.Request(RequestType.Normal, request, 20000);
                if ((response as WriteFirmwareStartResponseMessage) == null)
                {
                    throw new Exception("Response Error.");
                }
                context.ReportProgress(10, "Begin writing...");
                // Used only for progress: the packet count, a short last packet included, so the
                // last packet reports 100%.
                int total = (firmware.Length + 511) / 512;
                byte[] buff = new byte[512];

                ushort packetPos = 0;
                while (true)
                {
                    if (context.CancellationPending)
                        return;

                    int read = stream.Read(buff, 0, 512);
                    if (read == 0)
                        break;

                    Exception exp = null;
                    // With a bound of 1 the loop makes one attempt; a failed request is kept in
                    // exp and rethrown after it, ending the upload.
                    for (int i = 0; i < 1; i++)
                    {
                        try
                        {
                            request = new WriteFirmwareDataRequestMessage(packetPos, buff);
                            // This reply is not examined; only an exception counts as failure.
                            response = context.Request(RequestType.LargeWrite, request, 5000);
                            exp = null;
                            break; 
                        }
                        catch (Exception ex)
                        {
                            exp = ex;
                        }
                     }
                    if (exp != null) throw exp;

                    // packetPos is a ushort, so after index 65535 the numbering wraps to 0.
                    packetPos++;
                    // For a 1300-byte image total is 3, so the packets report 33%, 67% and 100%
                    // and overall progress 38, 66 and 95.
                    string progressMsg = String.Format("Writing {0:0}%...", 100d * packetPos / total);
                    context.ReportProgress((int)(10d + 85d * packetPos / total), progressMsg);
                }
                if(stream.Position!=stream.Length)
                    throw new Exception("Tranmit Failed!!");

                request = new WriteFirmwareFinishedRequestMessage();
                response = context.Request(RequestType.Normal, request, 5000);
                if ((response as WriteFirmwareFinishedResponseMessage) == null)
                {
                    throw new Exception("Response Error.");
                }
            }
            finally
            {
                // Runs on every exit, including cancellation and exceptions.
                request = null;
                GC.Collect();
            }
        }
    }
}
