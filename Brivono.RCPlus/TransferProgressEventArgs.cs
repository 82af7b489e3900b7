/*
 * Carries a transfer's progress to event handlers as two counts set once by the constructor and
 * read-only afterwards, since both setters are private.
 */
using System;

namespace Brivono.RCPlus
{
    public class TransferProgressEventArgs : EventArgs
    {
        /// <param name="bytesTransferred">Bytes done.</param>
        /// <param name="totalBytes">Bytes in all, -1 when unknown.</param>
        public TransferProgressEventArgs(long bytesTransferred, long totalBytes)
        {
            this.BytesTransferred = bytesTransferred;
            this.TotalBytes = totalBytes;
        }

        public long BytesTransferred { get; private set; }

        public long TotalBytes { get; private set; }
    }
}
