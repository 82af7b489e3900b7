/*
 * Maps each device command and its reply to the one byte that goes on the wire. The first group
 * holds the primary names, grouped by job: audio upload, firmware download, system and audio
 * config, runtime flags, licence and device info, and raw flash access. The alias group at the end
 * gives other names to the same bytes, so code using either spelling sends identical frames. Every
 * value must fit in a byte, so any value above 0xFF fails to compile.
 */
namespace Brivono.RCPlus
{
	/// <summary>
	/// Devices message ids
	/// </summary>
	public enum MessageIds : byte
	{
        /// <summary>
        /// Response ids are the request id with the high bit set, e.g. GetWorkingProgram 0x4B
        /// answers as 0xCB.
        /// </summary>
        Unknown = 0x00,
        /// <summary>
        /// Error reply id; it breaks the high-bit pairing used by the other codes.
        /// </summary>
        ERROR_CMD = 0X29,
        #region  写声道

        /// <summary>
        /// Audio uploads run in three steps: a start command, one or more data commands, then a
        /// finished command.
        /// </summary>
        WriteAudioStart = 0x33,
        WriteAudioStart_Resp = 0xB3,
        /// <summary>
        /// Each upload family's ids run data, then finished, then start in value order (0x30, 0x32,
        /// 0x33), so sorting by value does not give the order of calls.
        /// </summary>
        WriteAudioData = 0x30,
        WriteAudioData_Resp = 0xB0,
        WriteAudioFinished = 0x32,
        WriteAudioFinished_Resp = 0xB2,

        /// <summary>
        /// The special audio family follows the same pattern at 0x51 to 0x53, with each reply 0x80
        /// higher.
        /// </summary>
        WriteSpecialAudioStart = 0x53,
        WriteSpecialAudioStart_Resp = 0xD3,
        WriteSpecialAudioData = 0x51,
        WriteSpecialAudioData_Resp = 0xD1,
        WriteSpecialAudioFinished = 0x52,
        WriteSpecialAudioFinished_Resp = 0xD2,

        /// <summary>
        /// The break audio ids start right after the special ones, at 0x54 to 0x56.
        /// </summary>
        WriteBreakAudioStart = 0x56,
        WriteBreakAudioStart_Resp = 0xD6,
        WriteBreakAudioData = 0x54,
        WriteBreakAudioData_Resp = 0xD4,
        WriteBreakAudioFinished = 0x55,
        WriteBreakAudioFinished_Resp = 0xD5,

        /// <summary>
        /// The valve audio ids continue the run at 0x57 to 0x59, so the three extra families use
        /// the nine codes from 0x51 to 0x59 with no gaps.
        /// </summary>
        WriteValveAudioStart = 0x59,
        WriteValveAudioStart_Resp = 0xD9,
        WriteValveAudioData = 0x57,
        WriteValveAudioData_Resp = 0xD7,
        WriteValveAudioFinished = 0x58,
        WriteValveAudioFinished_Resp = 0xD8,
        /// <summary>
        /// This is a single request and reply, not a start/data/finished triple; 0x60 + 0x80 gives
        /// 0xE0.
        /// </summary>
        WriteAudioName = 0x60,
        WriteAudioName_Resp = 0xE0,
        #endregion



        //##################################################//
        //#         Code downloading                       #//
        //##################################################//
        #region Boot程序才有

        WriteFirmwareStart = 0x3A,
        /// <summary>
        /// Firmware download uses the same data, finished, start value order as audio: 0x38, 0x39,
        /// 0x3A.
        /// </summary>
        WriteFirmwareStart_Resp = 0xBA,
        WriteFirmwareData = 0x38,
        WriteFirmwareData_Resp = 0xB8,
        WriteFirmwareFinished = 0x39,
        WriteFirmwareFinished_Resp = 0xB9,
        /// <summary>
        /// Exists only in the bootloader program.
        /// </summary>
        RunToApplication = 0x3B,
        RunToApplication_Resp = 0xBB,
		#endregion

        /// <summary>
        /// The flash and audio info reads take 0x3C and 0x3D, the next free codes after
        /// RunToApplication's 0x3B.
        /// </summary>
        ReadFlashSpace = 0x3C,
        ReadFlashSpace_Resp = 0xBC,

        ReadAudioInfo = 0x3D,
        ReadAudioInfo_Resp = 0xBD,
		

		//##################################################//
		//#         System Init Config Parameters          #//
		//##################################################//

        ReadSystemConfig = 0x46,
        ReadSystemConfig_Resp = 0xC6,
		/// <summary>
		/// Byte values must match the copy in the Messaging namespace, since both map onto the same
		/// wire codes.
		/// </summary>
		GetSystemInfo = 0x4A,
		GetSystemInfo_Resp = 0xCA,
        /// <summary>
        /// ReadFirmwareInfo sits with the system ids here, but its value 0x4D falls between
        /// RunToBootLoader (0x4C) and GetThrottlePosition (0x4E).
        /// </summary>
        ReadFirmwareInfo = 0x4D,
        ReadFirmwareInfo_Resp = 0xCD,


		WriteSystemConfig = 0x47,
		WriteSystemConfig_Resp = 0xC7,


		ReadAudioConfig = 0x48,
		ReadAudioConfig_Resp = 0xC8,
		WriteAudioConfig = 0x49,
		WriteAudioConfig_Resp = 0xC9,

		GetWorkingProgram = 0x4B,
		GetWorkingProgram_Resp = 0xCB,
		RunToBootLoader = 0x4C,
		RunToBootLoader_Resp = 0xCC,

        GetThrottlePosition = 0x4E,
        GetThrottlePosition_Resp = 0xCE,

		
		
		
		//##################################################//
		//#         Runtime parameters set and get          #//
		//##################################################//
		
		SetStorageWriteProtected = 0x70,
		/// <summary>
		/// Response 0xF1 has the same value as the frame's first prefix byte.
		/// </summary>
		SetStorageWriteProtected_Resp = 0xF0,
		/// <summary>
		/// The get and set pair differ only in the low bit: set 0x70, get 0x71.
		/// </summary>
		GetStorageWriteProtected = 0x71,
		GetStorageWriteProtected_Resp = 0xF1,

		ReadHardwareInfo = 0x72,
		ReadHardwareInfo_Resp = 0xF2,

        #region License and device info

        /// <summary>
        /// The licence and device info requests take 0x73 to 0x75, and their replies take 0xF3 to
        /// 0xF5.
        /// </summary>
        WriteLicense = 0x73,
        WriteLicense_Resp = 0xF3,

        WriteDeviceInfo = 0x74,
        WriteDeviceInfo_Resp = 0xF4,

        ReadDeviceInfo = 0x75,
        ReadDeviceInfo_Resp = 0xF5,

        #endregion

        #region 定义两个万能指令

        /// <summary>
        /// The first payload byte chooses the flash operation, so one id covers many writes.
        /// </summary>
        MultiWrite = 0x76, //写FLASH万能指令，1个byte用来区分操作指令
        /// <summary>
        /// A single id covers every flash write that MultiWrite selects, so the reply id alone does
        /// not tell which operation it answers.
        /// </summary>
        MultiWrite_Resp = 0xF6,
        MultiRead = 0x77, //读FLASH万能指令
        MultiRead_Resp = 0xF7,
        #endregion
        /// <summary>
        /// The device changes speed after replying, so the reply comes back at the old rate.
        /// </summary>
        SetBaudRate = 0x78, //设置波特率指令
        SetBaudRate_Resp = 0xF8,
        AudioDelete = 0x79, //删除指令
        AudioDelete_Resp = 0xF9,
        FlashFormat = 0x7A, //格式化flash指令
        FlashFormat_Resp = 0xFA,
        /// <summary>
        /// ProduceCommand at 0x7B is the highest request id. Requests stay below 0x80 so that
        /// setting the high bit still gives a distinct reply byte.
        /// </summary>
        ProduceCommand = 0x7B,
        ProduceCommand_Resp = 0xFB,

        #region Aliases (other names the message classes use for the same ids)

        /// <summary>
        /// Every alias shares its target's underlying value. Enum.ToString on such a value returns
        /// one of the matching names, and which one is not fixed. A switch cannot list two aliases
        /// of the same value as separate case labels, because that is a duplicate case. Aliases
        /// refer to their targets by name, so changing a primary value moves every alias with it.
        /// </summary>
        ErrorMessage = ERROR_CMD,
        ReadSystemInfoResp = GetSystemInfo_Resp,
        GetWorkingProgramReq = GetWorkingProgram,
        GetWorkingProgramResp = GetWorkingProgram_Resp,
        GetWorkingProgramResponse = GetWorkingProgram_Resp,
        MultiReadResp = MultiRead_Resp,
        MultiReadResponse = MultiRead_Resp,
        MultiWriteResp = MultiWrite_Resp,
        MultiWriteResponse = MultiWrite_Resp,
        SetBaudRateResp = SetBaudRate_Resp,
        SetBaudRateResponse = SetBaudRate_Resp,
        ReadFirmwareInfoResp = ReadFirmwareInfo_Resp,
        ReadFirmwareInfoResponse = ReadFirmwareInfo_Resp,
        ReadHardwareInfoResp = ReadHardwareInfo_Resp,
        ReadHardwareInfoResponse = ReadHardwareInfo_Resp,
        /// <summary>
        /// The Fileset names are the ReadDeviceInfo pair, 0x75 and 0xF5.
        /// </summary>
        FilesetMessageId_Request = ReadDeviceInfo,
        FilesetMessageId_Response = ReadDeviceInfo_Resp,
        ReadDeviceInfoResp = ReadDeviceInfo_Resp,
        ReadDeviceInfoResponse = ReadDeviceInfo_Resp,
        WriteDeviceInfoResponse = WriteDeviceInfo_Resp,
        RunToApplicationRequest = RunToApplication,
        RunToApplicationResponse = RunToApplication_Resp,
        RunToApplicationReply = RunToApplication_Resp,
        RunToBootLoaderRequest = RunToBootLoader,
        RunToBootLoaderResponse = RunToBootLoader_Resp,
        RunToBootLoaderReply = RunToBootLoader_Resp,
        GetThrottlePositionResponse = GetThrottlePosition_Resp,
        SetStorageWriteProtectedResponse = SetStorageWriteProtected_Resp,
        GetStorageWriteProtectedResponse = GetStorageWriteProtected_Resp,
        /// <summary>
        /// The three flash names all resolve to 0x3C, and Enum.Parse accepts any of them.
        /// </summary>
        ReadFlashInfo = ReadFlashSpace,
        ReadFlashSpaceRequest = ReadFlashSpace,
        ReadFlashSpaceResponse = ReadFlashSpace_Resp,
        ReadAudioInfoRequest = ReadAudioInfo,
        ReadAudioInfoResponse = ReadAudioInfo_Resp,
        ReadSystemConfigRequest = ReadSystemConfig,
        ReadSystemConfigResponse = ReadSystemConfig_Resp,
        ReadSystemConfigReply = ReadSystemConfig_Resp,
        WriteSystemConfigRequest = WriteSystemConfig,
        WriteSystemConfigResponse = WriteSystemConfig_Resp,
        WriteSystemConfigReply = WriteSystemConfig_Resp,
        SystemConfigWrite = WriteSystemConfig,
        SystemConfigWriteReply = WriteSystemConfig_Resp,
        ReadAudioConfigRequest = ReadAudioConfig,
        ReadAudioConfigResponse = ReadAudioConfig_Resp,
        WriteAudioConfigRequest = WriteAudioConfig,
        WriteAudioConfigResponse = WriteAudioConfig_Resp,
        AudioConfigWriteRequest = WriteAudioConfig,
        AudioConfigWriteResponse = WriteAudioConfig_Resp,
        WriteAudioStartRequest = WriteAudioStart,
        WriteAudioStartResponse = WriteAudioStart_Resp,
        WriteAudioDataRequest = WriteAudioData,
        WriteAudioDataResponse = WriteAudioData_Resp,
        WriteAudioFinishedRequest = WriteAudioFinished,
        WriteAudioFinishedResponse = WriteAudioFinished_Resp,
        /// <summary>
        /// Each AudioData alias points at the data step of one of the four upload families.
        /// </summary>
        WriteAudioMessageId_AudioData = WriteAudioData,
        WriteSpecialAudioMessageId_AudioData = WriteSpecialAudioData,
        WriteBreakAudioMessageId_AudioData = WriteBreakAudioData,
        WriteValveAudioMessageId_AudioData = WriteValveAudioData,
        WriteSpecialAudioStartResponse = WriteSpecialAudioStart_Resp,
        WriteSpecialAudioDataResponse = WriteSpecialAudioData_Resp,
        WriteSpecialAudioFinishedResponse = WriteSpecialAudioFinished_Resp,
        WriteBreakAudioStartResponse = WriteBreakAudioStart_Resp,
        WriteBreakAudioDataResponse = WriteBreakAudioData_Resp,
        WriteBreakAudioFinishedResponse = WriteBreakAudioFinished_Resp,
        WriteValveAudioStartResponse = WriteValveAudioStart_Resp,
        WriteValveAudioDataResponse = WriteValveAudioData_Resp,
        WriteValveAudioFinishedResponse = WriteValveAudioFinished_Resp,
        /// <summary>
        /// WriteAudioInfo and WriteAudioName are the same 0x60 command.
        /// </summary>
        WriteAudioInfo = WriteAudioName,
        WriteAudioInfoResponse = WriteAudioName_Resp,
        WriteFirmwareStartResponse = WriteFirmwareStart_Resp,
        WriteFirmwareDataResponse = WriteFirmwareData_Resp,
        WriteFirmwareFinishedResponse = WriteFirmwareFinished_Resp,
        WriteLicenseRequest = WriteLicense,
        WriteLicenseResponse = WriteLicense_Resp,
        AudioDeleteRequest = AudioDelete,
        AudioDeleteResponse = AudioDelete_Resp,
        FlashFormatRequest = FlashFormat,
        FlashFormatResponse = FlashFormat_Resp,
        ProduceCommandRequest = ProduceCommand,
        ProduceCommandResponse = ProduceCommand_Resp,

        // Decimal-named ids the generation 2 licence messages use.
        _115write_license = WriteLicense,
        _243write_license_response = WriteLicense_Resp,

        #endregion
    }
}
