/*
 * Lets a BackgroundWorker's job be stopped by aborting its thread. OnDoWork records the thread
 * running the DoWork handlers, and Abort raises ThreadAbortException on that thread. The catch
 * marks the result cancelled and resets the abort so the thread carries on, and the finally clears
 * the reference.
 */
using System.ComponentModel;
using System.Threading;

namespace ElraNo.net.obteren.arrow.utils
{
  /// <summary>
  /// A simple subclass of BackgroundWorker with a convenient Abort() method
  /// </summary>
  public class AbortableBackgroundWorker : BackgroundWorker
  {
    #region Fields (1)

    Thread workerThread;

    #endregion Fields

    #region Methods (2)

    // Public Methods (1) 

    /// <summary>
    /// A convenient short-term solution to allow aborting of background workers
    /// </summary>
    public void Abort()
    {
      // Abort does nothing when no work is running.
      Thread thread = Interlocked.Exchange(ref workerThread, null);
      if (thread != null)
      {
        thread.Abort();
      }
    }

    // Protected Methods (1) 

    protected override void OnDoWork(DoWorkEventArgs e)
    {
      workerThread = Thread.CurrentThread;
      try
      {
        base.OnDoWork(e);
      }
      catch (ThreadAbortException)
      {
        e.Cancel = true; //We must set Cancel property to true!
        Thread.ResetAbort(); //Prevents ThreadAbortException propagation
      }
      finally
      {
        workerThread = null;
      }
    }

    #endregion Methods
  }
}
