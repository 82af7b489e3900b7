/*
 * Sends a ProduceCommand request carrying a delay through LargeWrite with a 5000 timeout and
 * returns null. Execute unboxes its first argument as uint, which the static helper guarantees.
 */
using Brivono.RCPlus.Protocals.Messaging;

namespace Brivono.RCPlus.Devices.EssVersion2.Messaging
{
    public class ProduceCommandAction : DeviceAction<object>
    {
        public static void Execute(Protocal protocal, uint delay)
        {
            protocal.DoAction<ProduceCommandAction, object>(delay);
        }

        public override object Execute(CommContext context, params object[] arguments)
        {
            AbstractRequestMessage message = new ProduceCommandRequestMessage((uint)arguments[0]);
            context.LargeWrite(message, 5000);
            return null;
        }
    }
}
