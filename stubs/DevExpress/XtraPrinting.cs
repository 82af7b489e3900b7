// Stand-in for DevExpress written for this project: the bar code symbology settings and the
// splash screen manager the project uses. The settings are only held; nothing is encoded.
namespace DevExpress.XtraPrinting.BarCode
{
    public enum QRCodeCompactionMode { AlphaNumeric, Numeric, Byte }
    public enum QRCodeVersion { AutoVersion, Version1, Version2, Version3, Version4 }

    public abstract class BarCodeGeneratorBase { }

    public class QRCodeGenerator : BarCodeGeneratorBase
    {
        public QRCodeCompactionMode CompactionMode { get; set; }
        public QRCodeVersion Version { get; set; }
    }
}

namespace DevExpress.XtraSplashScreen
{
    public static class SplashScreenManager
    {
        /// <summary>Closes the splash form if one is shown. This stand-in never shows one, so it does nothing.</summary>
        public static void CloseForm(bool throwExceptionIfAlreadyClosed) { }
    }
}
