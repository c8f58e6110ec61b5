/*
 * Runs load tests against the test hub through PerfBoss, either directly or through the load test
 * editor's view model. Boss builds a boss for one hub method with fixed parameter scripts and an
 * error file of its own; Setup fixes the invoke and agent creation intervals and varies only the
 * agent count and duration. Each test starts a boss in the constant, incrementing or burst mode
 * and waits on WaitForEnd before reading the statistics.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using BraviNo.Tresi;
using BraviNo.Tresi.DataAccess;
using Microsoft.FSharp.Core;
using OxyPlot.Series;
using Xunit;

namespace BraviNo.Tests
{
    public class LoadTestTests
    {
        /// <summary>
        /// The scripts are supplied through a function that returns the fixed array; a fresh GUID
        /// keeps error files apart between tests.
        /// </summary>
        static PerfBoss Boss(string method, params Tuple<string, string>[] scripts) =>
            new PerfBoss(TestEnvironment.HubUrl, "testHub", method, () => scripts, Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".errors.txt"));

        static PerfSetup Setup(int agents, int seconds) =>
            new PerfSetup { AgentCount = agents, TestDurationInSec = seconds, InvokeIntervalMsec = 100, AgentCreationIntervalInMsec = 300 };

        static void WaitForEnd(PerfBoss boss, int seconds)
        {
            var watch = Stopwatch.StartNew();
            while (boss.isTestActive && watch.Elapsed.TotalSeconds < seconds) Thread.Sleep(100);
            Assert.False(boss.isTestActive);
        }

        /// <summary>
        /// Behind the licence check: the editor's test starts its boss directly.
        /// </summary>
        [Fact]
        public void AConstantLoadWithTheStoredHeadersCountsEveryResponseAndPlotsEachSecond()
        {
            TestEnvironment.Ready();
            var headers = new HttpHeadersDAO();
            // The header goes into the stored HTTP headers, and the finally block saves an empty
            // set so later tests don't send it.
            headers.saveAll(new[] { new HttpHeadersDTO { Name = "X-Load", Value = "agent" } });
            try
            {
                var hub = HubPool.connect(TestEnvironment.HubUrl, null, null).Item1.serverInfo.Single();
                var editor = new PerfEditorViewModel(TestEnvironment.HubUrl, hub, hub.data.Single(m => m.name == "Header"));
                // The single parameter of Header is the name of the header to read back, X-Load
                // here.
                editor.Parameters[0].Script = "'X-Load'";
                // The editor plots each DatePointPlotMessage it receives through addPoint; the
                // listener is removed once the test has ended.
                using (Logger.listen(FSharpFunc<DatePointPlotMessage, Unit>.FromConverter(m => { editor.addPoint(m); return null; })))
                {
                    editor.PerfBoss.start(Setup(3, 6), PerfLoadMode.Constant);
                    Assert.True(editor.PerfBoss.isTestActive);
                    WaitForEnd(editor.PerfBoss, 30);
                }
                var stat = editor.PerfBoss.stat;
                Assert.Equal(3, stat.AgentCount);
                // Three agents over six seconds are expected to get more than six responses in
                // all.
                Assert.True(stat.TotalResp > 6, "responses: " + stat.TotalResp);
                Assert.Equal(0, stat.TotalErrors);
                Assert.True(stat.minResp <= stat.aveResp && stat.aveResp <= stat.maxResp && stat.RatePerSec > 0);
                // Each answer is the stored header's value, "agent" in JSON; without it, null.
                Assert.Equal(stat.TotalResp * "\"agent\"".Length, stat.TotalBytesReceived);
                Assert.All(new[] { editor.RatesPlot.PerfCounterPlotModel, editor.RatesPlot.SizePlotModel, editor.AvePlot.AveLifeTimePlotModel, editor.AvePlot.AveQueueTimePlotModel }, model =>
                {
                    Assert.NotEmpty(model.Series);
                    // Every series on all four plots has received at least one point.
                    Assert.All(model.Series, s => Assert.NotEmpty(((LineSeries)s).ItemsSource.Cast<object>()));
                });
            }
            finally
            {
                headers.saveAll(new HttpHeadersDTO[0]);
            }
        }

        [Fact]
        public void AnIncrementingLoadEndsWithTheAgentsItWasSetTo()
        {
            var boss = Boss("Ping");
            boss.start(Setup(4, 8), PerfLoadMode.Incrementing);
            WaitForEnd(boss, 30);
            // The incrementing load adds agents over the run and ends with all four.
            Assert.Equal(4, boss.stat.AgentCount);
            Assert.Equal(0, boss.stat.TotalErrors);
        }

        [Fact]
        public void AFailingMethodCountsErrorsAndWritesThemToTheErrorFile()
        {
            var boss = Boss("Fail", Tuple.Create("'disk full'", "reason"));
            // Two agents in burst mode call Fail for one second; each failure is counted and
            // written as a line holding the given reason.
            boss.start(Setup(2, 1), PerfLoadMode.Burst);
            WaitForEnd(boss, 30);
            Assert.True(boss.stat.TotalErrors > 0);
            // No call succeeds, so no response is counted.
            Assert.Equal(0, boss.stat.TotalResp);
            Assert.Equal(boss.stat.TotalErrors, File.ReadAllLines(boss.errorFile).Count(l => l.Contains("disk full")));
        }

        [Fact]
        public void StopEndsARunningTestEarly()
        {
            var boss = Boss("Ping");
            boss.start(Setup(2, 60), PerfLoadMode.Constant);
            Thread.Sleep(1000);
            // A 60 second test is stopped after one second; ending within 20 seconds shows stop
            // cut it short.
            boss.stop();
            WaitForEnd(boss, 20);
            Assert.True(boss.stat.TestDuration.TotalSeconds < 20);
        }

        [Fact]
        public void TheLoadTestEditorRefusesToStartInLiteMode()
        {
            var hub = HubPool.connect(TestEnvironment.HubUrl, null, null).Item1.serverInfo.Single();
            var editor = new PerfEditorViewModel(TestEnvironment.HubUrl, hub, hub.data.Single(m => m.name == "Ping"));
            // Under the free evaluation licence the operation mode is not the one load tests need,
            // so the run command starts nothing.
            Assert.False(editor.HasCorrectOperationMode);
            editor.RunPerfCommand.Execute(null);
            Assert.False(editor.PerfBoss.isTestActive);
            Assert.True(editor.CanStartTest);
            // CanStartTest stays true since no test is running, and the status shows red.
            Assert.Equal("Red", editor.StatusColor);
        }
    }
}
