/*
 * Wraps software-update and file-launch actions as F# function objects for callers that take
 * FSharpFunc values. The background-update function ignores its argument and runs download then
 * install on a thread-pool task. A continuation logs any exception the task ends with, while an
 * install failure that is only reported in the result is logged as an error inside the task.
 * UpdateStatusChecker separately asks whether an update exists for a licence and pushes the answer
 * into an about view model.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.FSharp.Core;
using BraviNo.Licensing;
using BraviNo.Tresi;
using Unit = Microsoft.FSharp.Core.Unit;

namespace Bootstrap {
using System.Runtime.CompilerServices;
using System.IO;



internal static class UpdateActions {
  /// <summary>
  /// The returned function ignores its argument; each call starts a new download-and-install task
  /// and returns at once without waiting for it.
  /// </summary>
  internal static FSharpFunc<T, Unit> RunUpdateInBackground<T> (System.Action<string> log) {
    return new UpdateActions.BackgroundUpdateFunction<T>(log);
  }
  
  /// <summary>
  /// Each call of the returned function resolves its argument's ToString() against the executable's
  /// folder and starts it as a process, so "help.pdf" opens exePath combined with "help.pdf", while
  /// an absolute path replaces the base as Path.Combine does.
  /// </summary>
  internal static FSharpFunc<T, Unit> LaunchFile<T> () {
    return new UpdateActions.LaunchFileFunction<T>();
  }
  
  [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
  [Serializable, CompilationMapping(SourceConstructFlags.Closure)]
  internal sealed class UpdateStatusChecker {
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public AboutViewModel viewModel;
    public FSharpRef<AboutViewModel> viewModelRef;
    public IBraviNoLicense curLicence;
    /// <summary>
    /// Writes canUpdate on viewModel but raises CanUpdate on viewModelRef.contents, so both must
    /// refer to the view model the UI binds to for the change to show.
    /// </summary>
    internal void Invoke() {
      Thread.Sleep(100);
      // Item1 says whether an update is available; Item2 is logged as info whatever the outcome.
      Tuple<bool, string> result = SoftwareUpdateBoss.hasUpdate(curLicence);
      string message = result.Item2;
      bool available = result.Item1;
      viewModel.canUpdate = available;
      Logger.log(Log.NewInfo(message));
      viewModelRef.contents.OnPropertyChanged("CanUpdate");
    }
  }
  
  [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
  [Serializable, CompilationMapping(SourceConstructFlags.Closure)]
  internal sealed class LogInfoAction {
    public LogInfoAction () {
    }
    
    internal void Invoke(string str) {
      Logger.log(Log.NewInfo(str));
    }
  }
  
  [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
  [Serializable, CompilationMapping(SourceConstructFlags.Closure)]
  internal sealed class DownloadAndInstallAction {
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public System.Action<string> log;
    public DownloadAndInstallAction(System.Action<string> log) {
      this.log = log;
    }
    
    /// <summary>
    /// Installing starts only after downloadUpdate returns; an exception from either call ends the
    /// task faulted, where LogTaskFailure reports it.
    /// </summary>
    internal void Invoke() {
      SoftwareUpdateBoss.downloadUpdate(log);
      Tuple<bool, string> result = SoftwareUpdateBoss.installUpdate(log);
      string message = result.Item2;
      bool installed = result.Item1;
      // A failed install that returns normally leaves the task without an exception, so it is
      // logged here instead.
      if (!installed) {
        Logger.log(Log.NewError(message));
      }
    }
  }
  
  [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
  [Serializable, CompilationMapping(SourceConstructFlags.Closure)]
  internal sealed class LogTaskFailure {
    public LogTaskFailure () {
    }
    
    /// <summary>
    /// Runs as a continuation whatever the outcome; only a faulted task has a non-null Exception,
    /// so successful or cancelled tasks log nothing.
    /// </summary>
    internal void Invoke(System.Threading.Tasks.Task ts) {
      AggregateException error = ts.Exception;
      if (error != null) {
        Logger.log(Log.NewError(Utils.prettyPrintException(error, new System.Text.StringBuilder(), 2)));
      }
    }
  }
  
  [Serializable]
  internal sealed class BackgroundUpdateFunction<T> : FSharpFunc<T, Unit> {
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public System.Action<string> log;
    [DebuggerNonUserCode, CompilerGenerated]
    internal BackgroundUpdateFunction(System.Action<string> log) {
      this.log = log;
    }
    
    public override Unit Invoke(T arg) {
      // The task is not awaited, so Invoke returns before the download starts; the null return is
      // the F# unit value.
      System.Threading.Tasks.Task.Run(new System.Action(new UpdateActions.DownloadAndInstallAction(log).Invoke)).ContinueWith(new System.Action<System.Threading.Tasks.Task>(new UpdateActions.LogTaskFailure().Invoke));
      return null;
    }
  }
  
  [Serializable]
  internal sealed class AlwaysTrueFilter : FSharpFunc<object, bool> {
    [DebuggerNonUserCode, CompilerGenerated]
    internal AlwaysTrueFilter() {
    }
    
    /// <summary>
    /// Accepts every item, including null.
    /// </summary>
    public override bool Invoke(object item) {
      return true;
    }
  }
  
  [Serializable]
  internal sealed class LaunchFileFunction<T> : FSharpFunc<T, Unit> {
    [DebuggerNonUserCode, CompilerGenerated]
    internal LaunchFileFunction() {
    }
    
    public override Unit Invoke(T arg) {
      string path = Path.Combine(BraviNo.Tresi.Utils.exePath, arg.ToString());
      System.Diagnostics.Process.Start(path);
      return null;
    }
  }
  
  [Serializable]
  internal sealed class AcceptAllFilter : FSharpFunc<object, bool> {
    [DebuggerNonUserCode, CompilerGenerated]
    internal AcceptAllFilter() {
    }
    
    public override bool Invoke(object item) {
      return true;
    }
  }
}
}
