/*
 * Translates between the one-byte baud-rate codes used in the set-baud-rate request and actual bit
 * rates, and holds a serial line's rate, data bits, parity and stop bits. GetValue finds a code by
 * running every defined code through GetBaudRate, so each enum member needs a case in that switch
 * or GetValue throws.
 */
using System;
using System.IO.Ports;

namespace Brivono.RCPlus
{
    /// <summary>
    /// Serial baud rates; the value is the code sent in the set-baud-rate request (78). 0 = none.
    /// </summary>
    public enum SerialBaudRateEnum : byte
    {
        BaudRate_9600 = 1,
        BaudRate_115200 = 2,
        BaudRate_230400 = 3,
        BaudRate_460800 = 4,
        BaudRate_921600 = 5,
    }

    public static class SerialBaudRateHelper
    {
        public static int GetBaudRate(SerialBaudRateEnum baudRate)
        {
            switch (baudRate)
            {
                case SerialBaudRateEnum.BaudRate_9600: return 9600;
                case SerialBaudRateEnum.BaudRate_115200: return 115200;
                case SerialBaudRateEnum.BaudRate_230400: return 230400;
                case SerialBaudRateEnum.BaudRate_460800: return 460800;
                case SerialBaudRateEnum.BaudRate_921600: return 921600;
                // Reached for 0 (none) or any undefined byte; GetValue never gets here for a
                // defined member.
                default: throw new ArgumentOutOfRangeException("baudRate");
            }
        }

        /// <summary>
        /// 0 (none) for a rate that has no code.
        /// </summary>
        public static SerialBaudRateEnum GetValue(int baudRate)
        {
            foreach (SerialBaudRateEnum value in Enum.GetValues(typeof(SerialBaudRateEnum)))
            {
                if (GetBaudRate(value) == baudRate) return value;
            }
            // For example GetValue(57600) matches no code and returns 0, the none code.
            return default(SerialBaudRateEnum);
        }
    }

    public class SerialPortSettings
    {
        /// <summary>
        /// Stores the four values as given, with no range checks; the private setters leave this
        /// constructor as the only place they are set.
        /// </summary>
        public SerialPortSettings(int baudRate, int dataBits, Parity parity, StopBits stopBits)
        {
            this.BaudRate = baudRate;
            this.DataBits = dataBits;
            this.Parity = parity;
            this.StopBits = stopBits;
        }

        public int BaudRate { get; private set; }

        public int DataBits { get; private set; }

        public Parity Parity { get; private set; }

        public StopBits StopBits { get; private set; }
    }
}
