/*
 * Matches ProduceCommand_Resp replies; ReadBody reads no bytes and leaves Data unset.
 */
using Brivono.RCPlus.Protocals.Messaging;

namespace Brivono.RCPlus.Devices.EssVersion2.Messaging
{
	public class ProduceCommandResponseMessage : ResponseMessage
	{
		public ProduceCommandResponseMessage()
			: base(MessageIds.ProduceCommand_Resp)
		{
		}

		public override int ReadBody(byte[] buffer, int offset, int length)
		{
			return offset;
		}
	}
}
