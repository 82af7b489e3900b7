/*
 * Holds the resource id for a download action; DoWork is empty, so calling it has no effect, and
 * LocalData and LatestData stay null because nothing here sets them.
 */
using System;
using System.Reflection;

namespace Brivono.RCPlus.UI
{
    public class DownloadResourceAction
    {
        private static readonly Common.Logging.ILog log = Common.Logging.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);


        private readonly Guid resourceId = Guid.Empty;
        public ResourcePackage LocalData { get; private set; }
        public Resource LatestData { get; private set; }

        public DownloadResourceAction(Guid resourceId)
        {
            this.resourceId = resourceId;
        }

        public void DoWork(DoWorkContext context)
        {
        }
    }
}
