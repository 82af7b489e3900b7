/*
 * Sends a flash-format request with an empty body through LargeWrite with a 5000 timeout and
 * returns null; the static Execute runs it through Protocal.DoAction with no arguments.
 */
using Brivono.RCPlus.Protocals.Messaging;

namespace Brivono.RCPlus.Devices.EssVersion2.Messaging
{
    public class FlashFormatAction : DeviceAction<object>
    {
        public static void Execute(Protocal protocal)
        {
            protocal.DoAction<FlashFormatAction, object>(new object[0]);
        }

        public override object Execute(CommContext context, params object[] arguments)
        {
            AbstractRequestMessage message = new FlashFormatRequestMessage();
            context.LargeWrite(message, 5000);
            return null;
        }
    }
}
