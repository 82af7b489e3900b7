/*
 * Gives background work a base with an overridable DoWork hook, and a context whose cancellation
 * flag always reads false and whose progress reports do nothing.
 */
using System.Reflection;

namespace Brivono.RCPlus.UI
{
    public class BackgroundAction
    {

        private static readonly Common.Logging.ILog log = Common.Logging.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public virtual void DoWork(DoWorkContext context)
        { }
        
    }

    public class DoWorkContext
    { 
        public bool CancellationPending
        { get { return false; } }

        public void ReportProgress(int percentProgress, string message)
        { }
    }
    
}
