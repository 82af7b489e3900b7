namespace Brivono.RCPlus.Protocals.Messaging
{
    /// <summary>
    /// 设备功能块响应
    /// </summary>
    public class GetWorkingProgramResponseMessage : AbstractResponseMessage
    {
        /// <summary>
        /// IsBootLoader
        /// </summary>
        public bool IsBootLoader { get; set; }

        /// <summary>
        /// 构造函数
        /// </summary>
        public GetWorkingProgramResponseMessage()
            : base((byte)MessageIds.GetWorkingProgramResp)
        {
        }
        
        /// <summary>
        /// 从缓冲区中读取数据
        /// </summary>
        /// <param name="buffer">读取数据缓冲区</param>
        /// <param name="offset">读取位置偏移量</param>
        /// <param name="length">读取数据长度</param>
        /// <returns>下一个位置</returns>
        public override int ReadBody(byte[] buffer, int offset, int length)
        {
            // Reads one status byte without checking length. Zero means bootloader, and any other
            // value means normal firmware.
            byte status = buffer[offset];

            this.IsBootLoader = (status == 0x00);

            return offset + 1;
        }
    }
}
