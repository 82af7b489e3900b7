/*
 * Wraps a BackgroundWorker with a reporter id and a step position (index out of count), so job
 * code can check the worker's cancellation flag through CancellationPending without holding the
 * worker itself.
 */
using System;
using System.ComponentModel;
using Common.Logging;

namespace Brivono.RCPlus.UI.BackgroundJobs {
  public class BackgroundContext {
    protected readonly BackgroundWorker bw;

    protected readonly int stepIndex;

    protected readonly int stepCount;

    protected readonly Guid reporter = Guid.Empty;

    private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

    public BackgroundContext(BackgroundWorker bw, Guid reporter, int stepIndex, int stepCount) {
      this.bw = bw;
      this.reporter = reporter;
      this.stepIndex = stepIndex;
      this.stepCount = stepCount;
    }

    public void ReportProgress(int progressPercentage, string message) {
    }

    public bool CancellationPending {
      // Reads the worker on each access, so a cancel requested after construction is seen; a null
      // worker throws here.
      get { return bw.CancellationPending; }
    }
  }

}
