/*
 * Progress arguments that add the package Id and byte counts to the base percentage and user
 * state. The percentage is passed in separately and not computed from the counts, so the caller
 * keeps them consistent.
 */
using System;
using System.ComponentModel;

namespace Brivono.RCPlus
{
    /// <summary>
    /// 下载任务进度事件参数。
    /// </summary>
    public class DownloadJobProgressChangedEventArgs : ProgressChangedEventArgs
    {
        /// <summary>
        /// 构造。
        /// </summary>
        /// <param name="jobId">任务标识。</param>
        /// <param name="totalBytesToReceive">要接受的字节数。</param>
        /// <param name="bytesReceived">已经接受的字节数。</param>
        /// <param name="progressPercentage">百分比。</param>
        /// <param name="userState">对象。</param>
        public DownloadJobProgressChangedEventArgs(Guid jobId, long totalBytesToReceive, long bytesReceived, int progressPercentage, object userState)
            : base(progressPercentage, userState)
        {
            this.PackageId = jobId;
            // The counts are stored as given; for example 512 of 2048 bytes matches a percentage
            // of 25 only if the caller passes 25.
            this.TotalBytesToReceive = totalBytesToReceive;
            this.BytesReceived = bytesReceived;
        }

        /// <summary>
        /// 下载任务标识。
        /// </summary>
        public Guid PackageId { get; private set; }
        /// <summary>
        /// 要接受的字节数。
        /// </summary>
        public long TotalBytesToReceive { get; private set; }
        /// <summary>
        /// 已经接受的字节数。
        /// </summary>
        public long BytesReceived { get; private set; }
    }
}
