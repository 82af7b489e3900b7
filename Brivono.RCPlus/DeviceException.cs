using System;

namespace Brivono.RCPlus
{
    /// <summary>
    /// Error codes of a device error reply (29 + u16 code).
    /// </summary>
    public enum ErrorCodeEnum : ushort
    {
        InvalidRequest = 1,
        APIIsNotLicensed = 2,
        APIVersionIncompatible = 3,
        InvalidChecksum = 4,
        InvalidPassword = 5,
        BadConnect = 6,
    }

    /// <summary>
    /// A device answered with an error reply, or the link failed.
    /// </summary>
    public class DeviceException : Exception
    {
        public DeviceException(ErrorCodeEnum errorCode)
            : this(errorCode, null)
        {
        }

        public DeviceException(ErrorCodeEnum errorCode, Exception innerException)
            : base("Device error: " + errorCode, innerException)
        {
            this.ErrorCode = errorCode;
        }

        public ErrorCodeEnum ErrorCode { get; private set; }
    }

    /// <summary>
    /// The device refused a licence (not licensed, wrong API version, checksum or password).
    /// </summary>
    public class DeviceLicenseException : DeviceException
    {
        public DeviceLicenseException(ErrorCodeEnum errorCode)
            : base(errorCode)
        {
        }
    }
}
