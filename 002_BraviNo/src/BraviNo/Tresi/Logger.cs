/*
 * Routes messages through one observable subject per message type. send and the typed helpers push
 * a value into the subject for its type, and listen subscribes a callback to the subject for T.
 * send keys on the runtime type while listen keys on T, so a listener for a base type does not see
 * a message sent as a derived type. Log entries get a level prefix and a timestamp before they are
 * published.
 */
using System;
using System.Net.Http;
using System.Windows;
using System.Windows.Threading;
using FSharpx.Control;
using Microsoft.FSharp.Core;

namespace BraviNo.Tresi
{
    public static class Logger
    {
        /// <summary>
        /// Memoized, so repeated lookups with the same Type reach the same Subject, which is what
        /// links senders to listeners.
        /// </summary>
        internal static FSharpFunc<Type, Subject<object>> cache { get; } =
            Utils.memoize<Type, Subject<object>>(FSharpFunc<Type, Subject<object>>.FromConverter(t => new Subject<object>()));

        internal static IDisposable listen1(Type t, FSharpFunc<object, Unit> callback)
        {
            var subject = cache.Invoke(t);
            return System.ObservableExtensions.Subscribe<object>(subject, msg => callback.Invoke(msg));
        }

        // in effect this is just an alias for .Subscribe except that Type is reflected instead of passed in explicitly
        public static IDisposable listen<T>(FSharpFunc<T, Unit> callback)
        {
            return listen1(typeof(T), FSharpFunc<object, Unit>.FromConverter(b => callback.Invoke((T)b)));
        }

        internal static FSharpFunc<T, Unit> WrapForDispatch<T>(FSharpFunc<T, Unit> cb)
        {
            return FSharpFunc<T, Unit>.FromConverter(msg =>
            {
                // dispatch back to the main thread if not on main thread
                if (Application.Current.Dispatcher.CheckAccess())
                    return cb.Invoke(msg);
                // Runs the callback synchronously on the UI dispatcher at Send priority, so the
                // sending thread waits until the callback finishes.
                return Application.Current.Dispatcher.Invoke(() => cb.Invoke(msg), DispatcherPriority.Send);
            });
        }

        public static void send<T>(T value)
        {
            // Keys on the runtime type, so a null value throws when GetType is called.
            cache.Invoke(value.GetType()).OnNext(value);
        }

        //more explicit version of send
        public static void rawHttpRequest(HttpRequestMessage value)
        {
            cache.Invoke(typeof(HttpRequestMessage)).OnNext(value);
        }

        public static void rawHttpResponse(HttpResponseMessage value)
        {
            cache.Invoke(typeof(HttpResponseMessage)).OnNext(value);
        }

        public static void hubInvoke(HubInvocation2 value)
        {
            cache.Invoke(typeof(HubInvocation2)).OnNext(value);
        }

        public static void perfDatePoint(DatePointPlotMessage value)
        {
            cache.Invoke(typeof(DatePointPlotMessage)).OnNext(value);
        }

        /// <summary>
        /// Any case other than Warning or Error is cast to Info and throws if it is something
        /// else.
        /// </summary>
        internal static Log PrefixWithTimestamp(Log value)
        {
            if (value is Log.Warning warning)
                return Log.NewWarning("WARN: " + DateTime.Now.ToString() + ": " + warning._msg + Environment.NewLine);
            if (value is Log.Error error)
                return Log.NewError("ERROR: " + DateTime.Now.ToString() + ": " + error._msg + Environment.NewLine);

            var info = (Log.Info)value;
            // Example: Info "started" becomes "INFO: ", then the local time, then ": started" and
            // a newline.
            return Log.NewInfo("INFO: " + DateTime.Now.ToString() + ": " + info._msg + Environment.NewLine);
        }

        public static void log(Log value)
        {
            cache.Invoke(typeof(Log)).OnNext(PrefixWithTimestamp(value));
        }
    }
}
