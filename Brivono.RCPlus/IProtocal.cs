using Brivono.RCPlus.IO;

namespace Brivono.RCPlus
{
    /// <summary>
    /// The protocol object of a connected device.
    /// </summary>
    public interface IProtocal
    {
        IBaseDevice BaseDevice { get; }
    }

    /// <summary>
    /// Progress and cancellation of a long device job.
    /// </summary>
    public interface IBackgroundWorker
    {
        void ReportProgress(int percentProgress, string message);

        bool CancellationPending { get; }
    }
}
