using System;
using System.ComponentModel;
using System.Threading;

namespace Brivono.RCPlus
{
    /// <summary>
    /// IBackgroundWorker over a BackgroundWorker.
    /// </summary>
    public class SimpleBackgroundWorker : IBackgroundWorker
    {
        private readonly BackgroundWorker worker;

        public SimpleBackgroundWorker(BackgroundWorker worker)
        {
            this.worker = worker;
        }

        public void ReportProgress(int percentProgress, string message)
        {
            this.worker.ReportProgress(percentProgress, message);
        }

        public bool CancellationPending
        {
            get { return this.worker.CancellationPending; }
        }
    }

    /// <summary>
    /// Base of the device events: Index is the event's number in the order events were made
    /// (the "queue" number logged by DeviceManager), Type names the kind of event.
    /// </summary>
    public abstract class DeviceQueueEventArgs : EventArgs
    {
        private static long lastIndex;

        protected DeviceQueueEventArgs(DateTime timestamp)
        {
            this.Index = Interlocked.Increment(ref lastIndex);
            this.Timestamp = timestamp;
        }

        public long Index { get; private set; }

        public string Type
        {
            get { return this.GetType().Name.Replace("EventArgs", ""); }
        }

        public DateTime Timestamp { get; private set; }
    }

    /// <summary>
    /// A port with a possible module appeared (product id and ISN are 0/empty until the module
    /// answered).
    /// </summary>
    public class DeviceArrivalEventArgs : DeviceQueueEventArgs
    {
        public DeviceArrivalEventArgs(DeviceEndPoint endPoint, FirmwareId productId, Guid deviceISN)
            : base(DateTime.Now)
        {
            this.EndPoint = endPoint;
            this.ProductId = productId;
            this.DeviceISN = deviceISN;
        }

        public DeviceEndPoint EndPoint { get; private set; }

        public FirmwareId ProductId { get; private set; }

        public Guid DeviceISN { get; private set; }
    }

    /// <summary>
    /// Connecting a module failed.
    /// </summary>
    public class DeviceAddFailedEventArgs : DeviceArrivalEventArgs
    {
        public DeviceAddFailedEventArgs(DeviceEndPoint endPoint, FirmwareId productId, Guid deviceISN, string message)
            : base(endPoint, productId, deviceISN)
        {
            this.Message = message;
        }

        public string Message { get; private set; }
    }

    /// <summary>
    /// A module is connected.
    /// </summary>
    public class DeviceAddedEventArgs : DeviceQueueEventArgs
    {
        public DeviceAddedEventArgs(DeviceEntry entry, DateTime timestamp)
            : base(timestamp)
        {
            this.Entry = entry;
        }

        public DeviceEntry Entry { get; private set; }
    }

    /// <summary>
    /// A module is gone.
    /// </summary>
    public class DeviceRemovedEventArgs : DeviceQueueEventArgs
    {
        public DeviceRemovedEventArgs(DeviceEntry entry, DateTime timestamp)
            : base(timestamp)
        {
            this.Entry = entry;
        }

        public DeviceEntry Entry { get; private set; }
    }
}

namespace Brivono.RCPlus.Communication
{
    /// <summary>
    /// Progress of a job on a module.
    /// </summary>
    public class ProgressChangedEventArgs : DeviceQueueEventArgs
    {
        public ProgressChangedEventArgs(DeviceEntry entry, int progressPercentage, string message, DateTime timestamp)
            : base(timestamp)
        {
            this.Entry = entry;
            this.ProgressPercentage = progressPercentage;
            this.Message = message;
        }

        public DeviceEntry Entry { get; private set; }

        public int ProgressPercentage { get; private set; }

        public string Message { get; private set; }
    }

    /// <summary>
    /// End of a job on a module.
    /// </summary>
    public class CompletedEventArgs : DeviceQueueEventArgs
    {
        public CompletedEventArgs(DeviceEntry entry, object result, Exception error, bool cancelled, DateTime timestamp)
            : base(timestamp)
        {
            this.Entry = entry;
            this.Result = result;
            this.Error = error;
            this.Cancelled = cancelled;
        }

        public DeviceEntry Entry { get; private set; }

        public object Result { get; private set; }

        public Exception Error { get; private set; }

        public bool Cancelled { get; private set; }
    }
}
