/*
 * Event arguments carrying the DownloadJob they concern, set once at construction.
 */
using System;

namespace Brivono.RCPlus
{
    /// <summary>
    /// 下载任务事件参数。
    /// </summary>
    public class DownloadJobEventArgs:EventArgs
    {
        /// <summary>
        /// 构造。
        /// </summary>
        /// <param name="job">任务。</param>
        public DownloadJobEventArgs(DownloadJob job)
        {
            this.Job = job;
        }

        /// <summary>
        /// 任务。
        /// </summary>
        public DownloadJob Job { get; private set; }
    }
}
