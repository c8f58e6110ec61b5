/*
 * Starts the WPF application: it creates the Application, the project and events explorer views
 * and the main window that hosts them, then hooks two Application events to logging and runs the
 * window. Each event is turned into an F# IEvent by CreateEvent from three parts, a subscriber, an
 * unsubscriber and a factory that wraps a curried F# callback in the matching WPF delegate, and
 * the nested classes supply those parts for each event. Dispatcher exceptions are marked handled
 * and logged as errors, and LoadCompleted logs the running version. Bootstrap.AppLauncher is the
 * process entry: it calls Start.Main and keeps the returned code in ExitCode.
 */
#pragma warning disable 1591

namespace BraviNo.Tresi
{
  using System;
  using System.Windows;

  [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Module)]
  public static class Start
  {
    /// <summary>
    /// entry point of the application
    /// </summary>
    public static int Main<TArgs>(TArgs argv)
    {
      // The Application is created before anything else because both event hookups below target
      // this instance, and app.Run at the end needs it.
      Application app = new Application();
      System.Windows.Controls.UserControl projectExplorerView = BraviNo.Tresi.ProjectExplorerView.create();
      System.Windows.Controls.UserControl eventsExplorerView = BraviNo.Tresi.EventsExplorerView.create();
      // The two explorer views are built first and then passed to the main window, which places
      // them; the type argument fixes both as UserControl.
      System.Windows.Window w = BraviNo.Tresi.MainWindowView.create<System.Windows.Controls.UserControl>(projectExplorerView, eventsExplorerView);
      // CreateEvent only packages the add and remove steps. No handler is attached until
      // AddToObservable subscribes, which asks the factory for a delegate and then passes it to
      // the subscriber.
      Microsoft.FSharp.Control.IEvent<System.Windows.Threading.DispatcherUnhandledExceptionEventHandler, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs> unhandledHandler = Microsoft.FSharp.Core.CompilerServices.RuntimeHelpers.CreateEvent<System.Windows.Threading.DispatcherUnhandledExceptionEventHandler, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs>(new Start.DispatcherExceptionSubscriber(app), new Start.DispatcherExceptionUnsubscriber(app), new Start.DispatcherExceptionHandlerFactory());
      Microsoft.FSharp.Core.FSharpFunc<System.Windows.Threading.DispatcherUnhandledExceptionEventArgs, Microsoft.FSharp.Core.Unit> logException = new Start.DispatcherExceptionLogger();
      // The subscription that AddToObservable returns is not kept, and nothing here removes the
      // handler, so the logger stays attached for the whole run.
      Microsoft.FSharp.Control.CommonExtensions.AddToObservable(unhandledHandler, logException);
      Microsoft.FSharp.Control.IEvent<System.Windows.Navigation.LoadCompletedEventHandler, System.Windows.Navigation.NavigationEventArgs> loadHandler = Microsoft.FSharp.Core.CompilerServices.RuntimeHelpers.CreateEvent<System.Windows.Navigation.LoadCompletedEventHandler, System.Windows.Navigation.NavigationEventArgs>(new Start.LoadCompletedSubscriber(app), new Start.LoadCompletedUnsubscriber(app), new Start.LoadCompletedHandlerFactory());
      Microsoft.FSharp.Core.FSharpFunc<System.Windows.Navigation.NavigationEventArgs, Microsoft.FSharp.Core.Unit> logVersion = new Start.VersionInfoLogger();
      Microsoft.FSharp.Control.CommonExtensions.AddToObservable(loadHandler, logVersion);
      // Run shows the window and blocks until the application shuts down. Its exit code becomes
      // Main's result.
      return app.Run(w);
    }

    /// <summary>
    /// Adds a handler to one Application's DispatcherUnhandledException. CreateEvent calls it each
    /// time a subscription is made.
    /// </summary>
    [System.Serializable()]
    internal sealed class DispatcherExceptionSubscriber : Microsoft.FSharp.Core.FSharpFunc<System.Windows.Threading.DispatcherUnhandledExceptionEventHandler, Microsoft.FSharp.Core.Unit>
    {
      public Application app;

      [System.Diagnostics.DebuggerNonUserCodeAttribute()]
      internal DispatcherExceptionSubscriber(Application app)  : base()
      {
        this.app = app;
      }
      public override Microsoft.FSharp.Core.Unit Invoke(System.Windows.Threading.DispatcherUnhandledExceptionEventHandler eventDelegate) 
      {
        this.app.DispatcherUnhandledException += eventDelegate;
        // Null is the value F# uses for unit, the empty result of a function run only for its
        // effect.
        return null;
      }
    }
    /// <summary>
    /// Mirror of the subscriber. It removes the same delegate from DispatcherUnhandledException
    /// when a subscription is disposed.
    /// </summary>
    [System.Serializable()]
    internal sealed class DispatcherExceptionUnsubscriber : Microsoft.FSharp.Core.FSharpFunc<System.Windows.Threading.DispatcherUnhandledExceptionEventHandler, Microsoft.FSharp.Core.Unit>
    {
      public Application app;

      [System.Diagnostics.DebuggerNonUserCodeAttribute()]
      internal DispatcherExceptionUnsubscriber(Application app)  : base()
      {
        this.app = app;
      }
      public override Microsoft.FSharp.Core.Unit Invoke(System.Windows.Threading.DispatcherUnhandledExceptionEventHandler eventDelegate) 
      {
        this.app.DispatcherUnhandledException -= eventDelegate;
        return null;
      }
    }
    /// <summary>
    /// Holds a curried F# callback (sender, then args) and exposes it as a two-argument method, so
    /// the callback can be bound to a WPF delegate.
    /// </summary>
    [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Closure)]
    [System.Serializable()]
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet=System.Runtime.InteropServices.CharSet.Auto)]
    [System.Runtime.CompilerServices.SpecialName()]
    internal sealed class DispatcherExceptionHandlerWrapper
    {
      [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
      public Microsoft.FSharp.Core.FSharpFunc<object, Microsoft.FSharp.Core.FSharpFunc<System.Windows.Threading.DispatcherUnhandledExceptionEventArgs, Microsoft.FSharp.Core.Unit>> callback;
      public DispatcherExceptionHandlerWrapper(Microsoft.FSharp.Core.FSharpFunc<object, Microsoft.FSharp.Core.FSharpFunc<System.Windows.Threading.DispatcherUnhandledExceptionEventArgs, Microsoft.FSharp.Core.Unit>> callback)  : base()
      {
        this.callback = callback;
      }
      internal void Invoke(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs args)
      {
        // InvokeFast applies both arguments in one call instead of applying them one at a time.
        // The unit result is discarded.
        _ = Microsoft.FSharp.Core.FSharpFunc<object, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs>.InvokeFast<Microsoft.FSharp.Core.Unit>(this.callback, sender, args);
      }
    }
    /// <summary>
    /// Factory that CreateEvent uses to turn each subscribed callback into a
    /// DispatcherUnhandledExceptionEventHandler, through a new wrapper per call.
    /// </summary>
    [System.Serializable()]
    internal sealed class DispatcherExceptionHandlerFactory : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.FSharpFunc<object, Microsoft.FSharp.Core.FSharpFunc<System.Windows.Threading.DispatcherUnhandledExceptionEventArgs, Microsoft.FSharp.Core.Unit>>, System.Windows.Threading.DispatcherUnhandledExceptionEventHandler>
    {
      [System.Diagnostics.DebuggerNonUserCodeAttribute()]
      internal DispatcherExceptionHandlerFactory()  : base()
      {
      }
      public override System.Windows.Threading.DispatcherUnhandledExceptionEventHandler Invoke(Microsoft.FSharp.Core.FSharpFunc<object, Microsoft.FSharp.Core.FSharpFunc<System.Windows.Threading.DispatcherUnhandledExceptionEventArgs, Microsoft.FSharp.Core.Unit>> callback) 
      {
        return new System.Windows.Threading.DispatcherUnhandledExceptionEventHandler(new Start.DispatcherExceptionHandlerWrapper(callback).Invoke);
      }
    }
    /// <summary>
    /// Callback given each dispatcher exception. It runs on the UI thread through the dispatcher
    /// event.
    /// </summary>
    [System.Serializable()]
    internal sealed class DispatcherExceptionLogger : Microsoft.FSharp.Core.FSharpFunc<System.Windows.Threading.DispatcherUnhandledExceptionEventArgs, Microsoft.FSharp.Core.Unit>
    {
      [System.Diagnostics.DebuggerNonUserCodeAttribute()]
      internal DispatcherExceptionLogger()  : base()
      {
      }
      public override Microsoft.FSharp.Core.Unit Invoke(System.Windows.Threading.DispatcherUnhandledExceptionEventArgs arg)
      {
        // Setting Handled keeps WPF from treating the exception as fatal, so the app carries on
        // after it is logged. Without it, the exception would still end the process.
        arg.Handled = true;
        // ToString includes the exception type, message and stack trace, not only the message.
        Logger.log(Log.NewError(arg.Exception.ToString()));
        return null;
      }
    }
    /// <summary>
    /// Adds a handler to the Application's LoadCompleted event, in the same pattern as the
    /// dispatcher exception subscriber.
    /// </summary>
    [System.Serializable()]
    internal sealed class LoadCompletedSubscriber : Microsoft.FSharp.Core.FSharpFunc<System.Windows.Navigation.LoadCompletedEventHandler, Microsoft.FSharp.Core.Unit>
    {
      public Application app;

      [System.Diagnostics.DebuggerNonUserCodeAttribute()]
      internal LoadCompletedSubscriber(Application app)  : base()
      {
        this.app = app;
      }
      public override Microsoft.FSharp.Core.Unit Invoke(System.Windows.Navigation.LoadCompletedEventHandler eventDelegate) 
      {
        this.app.LoadCompleted += eventDelegate;
        return null;
      }
    }
    /// <summary>
    /// Removes a LoadCompleted handler when its subscription is disposed.
    /// </summary>
    [System.Serializable()]
    internal sealed class LoadCompletedUnsubscriber : Microsoft.FSharp.Core.FSharpFunc<System.Windows.Navigation.LoadCompletedEventHandler, Microsoft.FSharp.Core.Unit>
    {
      public Application app;

      [System.Diagnostics.DebuggerNonUserCodeAttribute()]
      internal LoadCompletedUnsubscriber(Application app)  : base()
      {
        this.app = app;
      }
      public override Microsoft.FSharp.Core.Unit Invoke(System.Windows.Navigation.LoadCompletedEventHandler eventDelegate) 
      {
        this.app.LoadCompleted -= eventDelegate;
        return null;
      }
    }
    /// <summary>
    /// Adapts a curried callback to the (sender, NavigationEventArgs) shape that
    /// LoadCompletedEventHandler needs.
    /// </summary>
    [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Closure)]
    [System.Serializable()]
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet=System.Runtime.InteropServices.CharSet.Auto)]
    [System.Runtime.CompilerServices.SpecialName()]
    internal sealed class LoadCompletedHandlerWrapper
    {
      [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
      public Microsoft.FSharp.Core.FSharpFunc<object, Microsoft.FSharp.Core.FSharpFunc<System.Windows.Navigation.NavigationEventArgs, Microsoft.FSharp.Core.Unit>> callback;
      public LoadCompletedHandlerWrapper(Microsoft.FSharp.Core.FSharpFunc<object, Microsoft.FSharp.Core.FSharpFunc<System.Windows.Navigation.NavigationEventArgs, Microsoft.FSharp.Core.Unit>> callback)  : base()
      {
        this.callback = callback;
      }
      internal void Invoke(object sender, System.Windows.Navigation.NavigationEventArgs args)
      {
        _ = Microsoft.FSharp.Core.FSharpFunc<object, System.Windows.Navigation.NavigationEventArgs>.InvokeFast<Microsoft.FSharp.Core.Unit>(this.callback, sender, args);
      }
    }
    /// <summary>
    /// Builds a LoadCompletedEventHandler around each subscribed callback, wrapping it in a fresh
    /// LoadCompletedHandlerWrapper.
    /// </summary>
    [System.Serializable()]
    internal sealed class LoadCompletedHandlerFactory : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.FSharpFunc<object, Microsoft.FSharp.Core.FSharpFunc<System.Windows.Navigation.NavigationEventArgs, Microsoft.FSharp.Core.Unit>>, System.Windows.Navigation.LoadCompletedEventHandler>
    {
      [System.Diagnostics.DebuggerNonUserCodeAttribute()]
      internal LoadCompletedHandlerFactory()  : base()
      {
      }
      public override System.Windows.Navigation.LoadCompletedEventHandler Invoke(Microsoft.FSharp.Core.FSharpFunc<object, Microsoft.FSharp.Core.FSharpFunc<System.Windows.Navigation.NavigationEventArgs, Microsoft.FSharp.Core.Unit>> callback) 
      {
        return new System.Windows.Navigation.LoadCompletedEventHandler(new Start.LoadCompletedHandlerWrapper(callback).Invoke);
      }
    }
    /// <summary>
    /// Logs the version whenever LoadCompleted is raised. It ignores the navigation arguments.
    /// </summary>
    [System.Serializable()]
    internal sealed class VersionInfoLogger : Microsoft.FSharp.Core.FSharpFunc<System.Windows.Navigation.NavigationEventArgs, Microsoft.FSharp.Core.Unit>
    {
      [System.Diagnostics.DebuggerNonUserCodeAttribute()]
      internal VersionInfoLogger()  : base()
      {
      }
      public override Microsoft.FSharp.Core.Unit Invoke(System.Windows.Navigation.NavigationEventArgs arg)
      {
        // It logs once per LoadCompleted raise, so more than one completed load gives more than
        // one line.
        Logger.log(Log.NewInfo("You are running version " + Utils.currentAssemblyVersion));
        return null;
      }
    }
    /// <summary>
    /// Reads the code stored by AppLauncher.Launch. It stays 0, the default for a static int, until
    /// Start.Main has returned.
    /// </summary>
    [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Value)]
    internal static int LauncherExitCode
    {
      get
      {
        return global::Bootstrap.AppLauncher.ExitCode;
      }
    }
  }
}

namespace Bootstrap
{
  internal static class AppLauncher
  {
    /// <summary>
    /// Written only by Launch, after the message loop started by app.Run has ended.
    /// </summary>
    [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
    internal static int ExitCode;

    [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
    internal static int LastResult;

    [System.STAThreadAttribute()]
    public static void Launch()
    {
      // GetCommandLineArgs puts the program path first, ahead of the user's arguments. Start.Main
      // takes them as a generic argument and does not read them.
      global::Bootstrap.AppLauncher.ExitCode = global::BraviNo.Tresi.Start.Main<string[]>(global::System.Environment.GetCommandLineArgs());
    }

    /// <summary>
    /// The WPF UI thread must be single-threaded apartment. This attribute on the process entry
    /// method is what sets the apartment for the thread that runs Launch.
    /// </summary>
    [System.STAThreadAttribute()]
    public static void Main()
    {
      // Main returns void, so the code from Start.Main reaches callers only through
      // AppLauncher.ExitCode and Start.LauncherExitCode.
      Launch();
    }
  }
}
