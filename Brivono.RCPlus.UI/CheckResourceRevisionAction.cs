/*
 * Checks one resource against the server and queues a download when it is missing locally or the
 * server holds a newer revision. DoWork looks up the local package first, then the server record,
 * and picks a case from the two results.
 */
using System;
using System.Reflection;

namespace Brivono.RCPlus.UI
{
    public class CheckResourceRevisionAction
    {

        private static readonly Common.Logging.ILog log = Common.Logging.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private const string UserAgent = "Mozilla/4.0 (compatible; MSIE 7.0; Windows NT 6.3; WOW64; Trident/8.0; .NET4.0C; .NET4.0E; .NET CLR 2.0.50727; .NET CLR 3.0.30729; .NET CLR 3.5.30729; Tablet PC 2.0) RCPlus/1.5.6.0";

        private readonly Guid resourceId = Guid.Empty;
        public ResourcePackage LocalData { get; private set; }
        public Resource LatestData { get; private set; }

        public CheckResourceRevisionAction(Guid resourceId)
        {
            this.resourceId = resourceId;
        }

        public void DoWork(DoWorkContext context)
        {
            ResourcePackage localResource = null;
            try
            {
                localResource = DownloadManager.Default.GetResource(resourceId);
            }
            catch (Exception ex)
            {
                log.Error("DownloadManager.GetResource Error.", ex);
                // A failure in the local lookup is logged and rethrown, so the server is never
                // queried in that case.
                throw ex;
            }
            var serverResource = ResourceService.Default.GetResourceFromServive(resourceId);
            // Not stored locally: a missing server record is an error, otherwise a download job is
            // created from the server name and download URL.
            if (localResource == null)
            {
                if (serverResource == null)
                {
                    throw new Exception("Resource not exists.");
                }
                DownloadManager.Default.CreateJob(resourceId, serverResource.Resource.Name, new Uri(ResourceService.GetDownloadUrl(resourceId)), "", UserAgent);
            }
            else
            {
                // Only a strictly higher server revision queues a download; local 3 against server
                // 4 creates a job, 3 against 3 does not, and a null server record does nothing.
                if (serverResource != null && serverResource.Resource.Revision > localResource.Resource.Revision)
                {
                    DownloadManager.Default.CreateJob(resourceId, serverResource.Resource.Name, new Uri(ResourceService.GetDownloadUrl(resourceId)), "", UserAgent);
                }
            }
        }
        
    }
}
