using System;
using System.Threading;
using System.Threading.Tasks;

namespace Import
{
  /// <summary>
  /// Keeps one cancellation source per import file, so starting a new import for a file cancels the
  /// job already running for it.
  /// </summary>
  internal static class PartFactory
  {
    static Random rand = new Random();

    static System.Collections.Generic.Dictionary<ImportFile, CancellationTokenSource> _runningTasks =
      new System.Collections.Generic.Dictionary<ImportFile, CancellationTokenSource>();

    /**		Starts the import task running on a cancellation token, if that token is
     *    cancelled during the run, it will abort.
     *    Will cancel the current task for the same file if it is running
     * */
    public static void RunImportAsync(ImportFile importFile)
    {
      // Cancel runs before Remove, so the old job sees its token cancelled. Any exception from
      // either call is ignored, so a restart never fails at this point.
      if (_runningTasks.ContainsKey(importFile))
      {
        try
        {
          _runningTasks[importFile].Cancel();
          _runningTasks.Remove(importFile);
        }
        catch
        {
          //do nothing
        }
      }

      CancellationTokenSource tokenSource = new CancellationTokenSource();
      CancellationToken ct = tokenSource.Token;

      if (_runningTasks.ContainsKey(importFile))
      {
        try
        {
          _runningTasks[importFile].Cancel();
          _runningTasks.Remove(importFile);
        }
        catch
        {
          //do nothing
        }
      }

      try
      {
        _runningTasks.Add(importFile, tokenSource);
      }
      catch
      {
        //do nothing
      }

      // The token also goes to StartNew, so a job cancelled before it is scheduled never runs.
      Task.Factory.StartNew(() =>
        {
          RunImportDirectly(importFile, ct);
        }
      , ct);

    }

    /// <summary>
    /// This function is used to delay the start of an import by a fixed
    /// number of milliseconds to allow other imports to kick off and start doing
    /// work before this import is launched.
    /// </summary>
    /// <param name="importFile"></param>
    /// <param name="ct"></param>
    public static void RunImportDirectly(ImportFile importFile, CancellationToken ct)
    {
      Int32 delay = 200;

      // The variable is set to null first so the callback can refer to it and dispose the timer.
      // The timer fires once after 200 ms because its period is Timeout.Infinite.
      Timer timer = null;

      timer = new Timer((ignore) =>
      {
        timer.Dispose();

        try
        {
          // This check runs after the delay, so an import restarted during the 200 ms wait stops
          // here before doing any work.
          ct.ThrowIfCancellationRequested();

          DoImport(importFile, ct);
        }
        catch (OperationCanceledException)
        {
          //nop
        }
        catch (Exception e)
        {
          importFile.ErrorMessage = e.Message;
        }
      }, null, delay, Timeout.Infinite);
    }

    public static void DoImport(ImportFile importFile, CancellationToken ct)
    {
      PartsModel pm = ImportRoutine.BuildParts(importFile, ct);
      pm.SettingsUsedToImport = importFile.LayerSettings.Clone();
      importFile.PartsModel = pm;

      // The parts model is already stored on the file before this check. If cancellation happens
      // here, only IsValid is left unset.
      ct.ThrowIfCancellationRequested();

      importFile.IsValid = true;
    }


  }
}
