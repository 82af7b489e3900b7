namespace Brivono.RCPlus.IO
{
    /// <summary>
    /// A link to a device that sends one request frame and returns the payload of the reply
    /// (serial port or USB disk).
    /// </summary>
    public interface IBaseDevice
    {
        bool IsOpen { get; }

        void Open();

        void Close();

        /// <summary>
        /// Reply timeout in milliseconds.
        /// </summary>
        int RequestTimeout { get; set; }

        void Request(byte[] data, int count, out byte[] received, out int receivedCount, int retryCount = 0);

        /// <summary>
        /// False once the link no longer answers (the device is then dropped).
        /// </summary>
        bool Valid { get; }
    }
}
