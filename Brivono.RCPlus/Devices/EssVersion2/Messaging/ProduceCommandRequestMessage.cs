/*
 * ProduceCommand request whose body is only the Delay value, written by the inherited formatter;
 * the reply is expected under ProduceCommand_Resp.
 */
using Brivono.RCPlus.Protocals.Messaging;

namespace Brivono.RCPlus.Devices.EssVersion2.Messaging
{
	public class ProduceCommandRequestMessage : RequestMessage
	{
		public uint Delay { get; set; }

		public ProduceCommandRequestMessage(uint delay)
			: base(MessageIds.ProduceCommand, MessageIds.ProduceCommand_Resp)
		{
			Delay = delay;
		}

		protected override int WriteBody(byte[] buffer, int offset)
		{
			offset += formatter.FormatUInt32(buffer, offset, Delay);
			return offset;
		}
	}
}
