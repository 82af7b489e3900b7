/*
 * Completion arguments that add the package Id to the standard error, cancelled and user-state
 * values; the constructor's jobId parameter is stored as PackageId.
 */
using System;
using System.ComponentModel;
using Brivono.RCPlus;

namespace Brivono.RCPlus
{
    /// <summary>
    /// 下载任务完成事件参数。
    /// </summary>
    public class DownloadJobCompletedEventArgs: AsyncCompletedEventArgs
    {
        /// <summary>
        /// 构造。
        /// </summary>
        /// <param name="jobId">任务标识。</param>
        /// <param name="error">错误信息。</param>
        /// <param name="cancelled">是否已经取消。</param>
        /// <param name="userState">对象。</param>
        public DownloadJobCompletedEventArgs(Guid jobId, Exception error, bool cancelled, object userState)
            : base(error, cancelled, userState)
        {
            // The Id is set once here and is read-only afterwards.
            this.PackageId = jobId;
        }

        /// <summary>
        /// 下载任务标识。
        /// </summary>
        public Guid PackageId { get; private set; }
    }
}
