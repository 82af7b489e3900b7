namespace Brivono.RCPlus.Protocals.Messaging
{
    /// <summary>
    /// Reduced copy of the device command table; each value must match its namesake in
    /// Brivono.RCPlus.MessageIds.
    /// </summary>
    public enum MessageIds : byte
    {
        #region  未定义

        ERROR_CMD = 0X29,
        Unknown = 0x00,

		//##################################################//
		//#         运行时参数设置和读取           #//
		//##################################################//
        GetSystemInfo = 0x4A,
        GetSystemInfo_Resp = 0xCA,

        /// <summary>
        /// Used for baud probing and the heartbeat; the reply's second byte tells normal from
        /// bootloader.
        /// </summary>
        GetWorkingProgram = 0x4B,
        GetWorkingProgram_Resp = 0xCB,

        #region 定义两个万能指令
        MultiWrite = 0x76, //写FLASH万能指令，1个byte用来区分操作指令
        MultiWrite_Resp = 0xF6,
        MultiRead = 0x77, //读FLASH万能指令
        MultiRead_Resp = 0xF7,
        #endregion

        SetBaudRate = 0x78, //设置波特率指令
        SetBaudRate_Resp = 0xF8,

        // Other names the message classes use for the same ids.
        ErrorMessage = ERROR_CMD,
        ReadSystemInfoReq = GetSystemInfo,
        ReadSystemInfoResp = GetSystemInfo_Resp,
        GetWorkingProgramReq = GetWorkingProgram,
        GetWorkingProgramResp = GetWorkingProgram_Resp,
        LargeReadRequest = MultiRead,
        LargeReadResp = MultiRead_Resp,
        LargeWriteRequest = MultiWrite,
        LargeWriteResp = MultiWrite_Resp,
        SetBaudRateReq = SetBaudRate,
        SetBaudRateResp = SetBaudRate_Resp,

        #endregion
        
    }
}
