/*
 * Runs a timed load test against one hub method and feeds its statistics and per-second plot
 * points to the UI. start resets the shared PerfStat, deletes the old error file, sets a
 * cancellation token that fires after the test duration, and hands run a long-running thread. run
 * starts a ticker and the agents for the chosen mode, waits for them, and then stops every
 * connection and clears isTestActive. Each invoke evaluates the argument scripts, calls the method
 * and updates the counters under sync. tick empties the per-second byte counter and publishes the
 * plot messages.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNet.SignalR.Client;
using Newtonsoft.Json;

namespace BraviNo.Tresi
{
    /// <summary>
    /// Chooses how run creates connections: Constant opens all agents at once, Incrementing adds
    /// one agent per creation interval, and Burst has one worker that owns every connection and
    /// makes them invoke together.
    /// </summary>
    public enum PerfLoadMode
    {
        Constant,
        Incrementing,
        Burst,
    }

    /// <summary>
    /// Runs a load test of one hub method: agents, each its own connection to the URL, invoke the
    /// method with the arguments their scripts yield, while PerfStat follows and each second the
    /// measures go to the plots.
    /// </summary>
    public class PerfBoss
    {
        /// <summary>
        /// This PerfStat object is also shown by the editor's summary grid. invoke, agent, burst
        /// and error write it under sync, and its testStopwatch drives the TestDuration that the
        /// rate uses.
        /// </summary>
        internal PerfStat stat = new PerfStat { testStopwatch = new Stopwatch() };
        /// <summary>
        /// Volatile because the UI thread reads it in addPoint while run's finally clears it on a
        /// pool thread.
        /// </summary>
        internal volatile bool isTestActive;
        internal readonly string url, hubName, method, errorFile;
        /// <summary>
        /// Called on every invocation, so each call evaluates the scripts as they are at that
        /// moment; each pair is a script and its argument name.
        /// </summary>
        readonly Func<Tuple<string, string>[]> scripts;
        /// <summary>
        /// Guards the check-and-set of isTestActive, every update of stat, totalElapsed and
        /// bytesLastSecond, and each append to the error file.
        /// </summary>
        readonly object sync = new object();
        /// <summary>
        /// A new source is created on each start; stop cancels whichever source is current.
        /// </summary>
        CancellationTokenSource cancel;
        /// <summary>
        /// Every connection that was created, so run's finally can stop all of them; it is locked
        /// on itself, separately from sync.
        /// </summary>
        readonly List<HubConnection> agents = new List<HubConnection>();
        /// <summary>
        /// Received characters since the last tick; tick reads it and sets it back to zero.
        /// </summary>
        long bytesLastSecond;
        /// <summary>
        /// The sum of response times in ms that AveResp divides; start resets it to zero.
        /// </summary>
        double totalElapsed;

        public PerfBoss(string url, string hubName, string method, Func<Tuple<string, string>[]> scripts, string errorFile)
        {
            this.url = url;
            this.hubName = hubName;
            this.method = method;
            this.scripts = scripts;
            this.errorFile = errorFile;
        }

        /// <summary>
        /// Starts the test in the background; it ends after the setup's duration or at stop().
        /// </summary>
        public void start(PerfSetup setup, PerfLoadMode mode)
        {
            // The check and the set happen inside one lock, so when start is called twice only the
            // first call launches a test and the second returns.
            lock (sync)
            {
                if (isTestActive) return;
                isTestActive = true;
            }
            stat.Reset();
            totalElapsed = 0;
            // The file is deleted so that it holds only this run's errors.
            if (File.Exists(errorFile)) File.Delete(errorFile);
            cancel = new CancellationTokenSource();
            // The same token ends the test both when the duration runs out and when stop is
            // called.
            cancel.CancelAfter(TimeSpan.FromSeconds(setup.TestDurationInSec));
            var token = cancel.Token;
            // The watch starts before any connection opens, so TestDuration and the rate include
            // the connect time.
            stat.StartWatch();
            thread(() => run(setup, mode, token));
        }

        /// <summary>
        /// Agents block while they wait, so each runs on a thread of its own.
        /// </summary>
        static Task thread(Action work) => Task.Factory.StartNew(work, TaskCreationOptions.LongRunning);

        public void stop()
        {
            cancel?.Cancel();
        }

        void run(PerfSetup setup, PerfLoadMode mode, CancellationToken token)
        {
            var workers = new List<Task>();
            var ticker = thread(() => tick(token));
            try
            {
                switch (mode)
                {
                    case PerfLoadMode.Constant:
                        // Agent threads loop until the token is cancelled, so the WaitAll below
                        // lasts the whole test.
                        for (int i = 0; i < setup.AgentCount; i++) workers.Add(thread(() => agent(setup.InvokeIntervalMsec, token)));
                        break;
                    case PerfLoadMode.Incrementing:
                        // WaitOne returns early on cancel, and the token check stops the ramp. For
                        // example, 10 agents with a 1000 ms interval start the last agent after
                        // about 9 s.
                        for (int i = 0; i < setup.AgentCount && !token.IsCancellationRequested; i++)
                        {
                            workers.Add(thread(() => agent(setup.InvokeIntervalMsec, token)));
                            token.WaitHandle.WaitOne(setup.AgentCreationIntervalInMsec);
                        }
                        break;
                    case PerfLoadMode.Burst:
                        workers.Add(thread(() => burst(setup, token)));
                        break;
                }
                // A burst worker can return once BurstDurationInSec has passed, but ticker.Wait
                // still holds run until the token fires, so the test lasts its full duration.
                Task.WaitAll(workers.ToArray());
                ticker.Wait();
            }
            catch (Exception ex)
            {
                // For example, an AggregateException from WaitAll is counted and written to the
                // error file.
                error(ex);
            }
            finally
            {
                lock (agents)
                {
                    // Each Stop runs on its own thread with a 5 s limit, so one slow connection
                    // does not make the others wait their turn.
                    Task.WaitAll(agents.Select(a => thread(() => a.Stop(TimeSpan.FromSeconds(5)))).ToArray());
                    agents.Clear();
                }
                stat.StopWatch();
                stat.RaiseAllProperty();
                // This is cleared last, so a new start can begin only after the connections are
                // stopped and the final figures are raised.
                isTestActive = false;
            }
        }

        /// <summary>
        /// An agent connects as Tresi's connection does, with the stored settings.
        /// </summary>
        HubConnection connect(out IHubProxy proxy, CancellationToken token)
        {
            // The connection takes the request headers of the pooled connection for this URL; when
            // the pool has none, the headers are null.
            var con = new HubCon(url, HubPool.getConnection(url)?.ConnectionInfo.reqHeaders);
            proxy = con.CreateHubProxy(hubName);
            // The connection is registered before Start, so one whose start fails or is cancelled
            // is still stopped in run's finally.
            lock (agents) agents.Add(con);
            // Wait(token) throws when the test ends during connect; the callers log that error
            // only if the token was not cancelled.
            con.Start().Wait(token);
            return con;
        }

        /// <summary>
        /// One agent: a connection that invokes the method every interval until the end.
        /// </summary>
        void agent(int invokeIntervalMsec, CancellationToken token)
        {
            IHubProxy proxy;
            try
            {
                connect(out proxy, token);
            }
            catch (Exception ex)
            {
                if (!token.IsCancellationRequested) error(ex);
                return;
            }
            // Counts only agents that connected.
            lock (sync) stat.AgentCount += 1;
            while (!token.IsCancellationRequested)
            {
                invoke(proxy, token);
                // The wait starts after the call returns, so the real period is the response time
                // plus the interval.
                token.WaitHandle.WaitOne(invokeIntervalMsec);
            }
        }

        /// <summary>
        /// All agents invoke together every burst interval, for the burst duration.
        /// </summary>
        void burst(PerfSetup setup, CancellationToken token)
        {
            var proxies = new List<IHubProxy>();
            for (int i = 0; i < setup.AgentCount; i++)
            {
                try
                {
                    // Connections open one after another; a failed one is skipped and the burst
                    // goes on with the rest.
                    connect(out var proxy, token);
                    proxies.Add(proxy);
                    lock (sync) stat.AgentCount += 1;
                }
                catch (Exception ex)
                {
                    if (!token.IsCancellationRequested) error(ex);
                }
            }
            var burstEnd = Stopwatch.StartNew();
            while (!token.IsCancellationRequested && burstEnd.Elapsed.TotalSeconds < setup.BurstDurationInSec)
            {
                // Each round waits for every call to finish before the interval starts. For
                // example, 200 ms responses and a 1000 ms interval give one round about every 1.2
                // s.
                Task.WaitAll(proxies.Select(p => thread(() => invoke(p, token))).ToArray());
                token.WaitHandle.WaitOne(setup.BurstIntervalInMsec);
            }
        }

        /// <summary>
        /// One call; a call still waiting when the test ends is dropped, not counted.
        /// </summary>
        void invoke(IHubProxy proxy, CancellationToken token)
        {
            // Started before the scripts run, so elapsed includes script evaluation.
            var watch = Stopwatch.StartNew();
            try
            {
                var args = scripts().Select(s => ScriptRun.execute(s.Item1, s.Item2)).ToArray();
                var call = proxy.Invoke<object>(method, args);
                // Wait(token) throws OperationCanceledException at the end of the test, and the
                // filtered catch below swallows it.
                call.Wait(token);
                var result = call.Result;
                var elapsed = watch.Elapsed.TotalMilliseconds;
                // These are character counts of the JSON text of the arguments and the result.
                long sent = JsonConvert.SerializeObject(args).Length, received = JsonConvert.SerializeObject(result).Length;
                lock (sync)
                {
                    stat.TotalResp += 1;
                    totalElapsed += elapsed;
                    // The first response seeds the minimum. For example, a first call of 40 ms
                    // sets it to 40, and a later 25 ms call lowers it to 25.
                    stat.MinResp = stat.totalResp == 1 ? elapsed : Math.Min(stat.minResp, elapsed);
                    stat.MaxResp = Math.Max(stat.maxResp, elapsed);
                    stat.AveResp = totalElapsed / stat.totalResp;
                    // Responses per second since the start; the 0.001 s floor avoids dividing by
                    // zero. For example, 500 responses after 10 s give 50.
                    stat.RatePerSec = stat.totalResp / Math.Max(stat.TestDuration.TotalSeconds, 0.001);
                    stat.TotalBytesSent += sent;
                    stat.TotalBytesReceived += received;
                    // Only received characters feed the per-second plot.
                    bytesLastSecond += received;
                }
            }
            catch (OperationCanceledException) when (token.IsCancellationRequested)
            {
            }
            catch (Exception ex)
            {
                error(ex);
            }
        }

        /// <summary>
        /// Counts the error and writes it to the error file.
        /// </summary>
        void error(Exception ex)
        {
            // Task waits wrap faults, so the first inner exception is written instead of the
            // wrapper.
            var e = ex is AggregateException agg ? agg.Flatten().InnerExceptions[0] : ex;
            lock (sync)
            {
                stat.TotalErrors += 1;
                // The folder is created before the append, and the lock keeps errors from
                // different threads from writing at the same time.
                Directory.CreateDirectory(Path.GetDirectoryName(errorFile));
                File.AppendAllText(errorFile, string.Format("{0:O} {1}: {2}{3}", DateTime.Now, e.GetType().Name, e.Message, Environment.NewLine));
            }
        }

        /// <summary>
        /// Each second: the statistics refresh and a plot message per measure goes out.
        /// </summary>
        void tick(CancellationToken token)
        {
            var counters = HttpCounters.open();
            // WaitOne returns true on cancel, which ends the loop; a false result after one second
            // means one sample is due.
            while (!token.WaitHandle.WaitOne(1000))
            {
                var now = DateTime.Now;
                long bytes;
                lock (sync)
                {
                    // The value is read and reset under the same lock that invoke adds under, so
                    // no bytes are lost between the two steps.
                    bytes = bytesLastSecond;
                    bytesLastSecond = 0;
                }
                stat.RaiseAllProperty();
                Logger.perfDatePoint(DatePointPlotMessage.NewBytesPerSec(stat.agentCount, new DatePoint { dt = now, value = bytes }));
                // Without counters, only the bytes point is plotted.
                if (counters == null) continue;
                // The indexes follow the order of the names in HttpCounters.open.
                Logger.perfDatePoint(DatePointPlotMessage.NewHttpWebCreatedPerSec(new DatePoint { dt = now, value = counters[0].NextValue() }));
                Logger.perfDatePoint(DatePointPlotMessage.NewHttpWebAbortedPerSec(new DatePoint { dt = now, value = counters[1].NextValue() }));
                Logger.perfDatePoint(DatePointPlotMessage.NewHttpWebFailedPerSec(new DatePoint { dt = now, value = counters[2].NextValue() }));
                Logger.perfDatePoint(DatePointPlotMessage.NewHttpWebAveLifetime(new DatePoint { dt = now, value = counters[3].NextValue() }));
                Logger.perfDatePoint(DatePointPlotMessage.NewHttpWebAveQueuetime(new DatePoint { dt = now, value = counters[4].NextValue() }));
            }
        }

        /// <summary>
        /// The platform's HTTP request counters of this process, where it has them.
        /// </summary>
        static class HttpCounters
        {
            internal static PerformanceCounter[] open()
            {
                try
                {
                    // The counter instance is this process's name.
                    var instance = Process.GetCurrentProcess().ProcessName;
                    return new[] { "HttpWebRequests Created/Sec", "HttpWebRequests Aborted/Sec", "HttpWebRequests Failed/Sec", "HttpWebRequest Average Lifetime", "HttpWebRequest Average Queue Time" }
                        .Select(name => new PerformanceCounter(".NET CLR Networking 4.0.0.0", name, instance, true)).ToArray();
                }
                catch (Exception)
                {
                    // Any failure, such as a missing category, gives null, and tick then skips the
                    // counter points.
                    return null;
                }
            }
        }
    }
}
