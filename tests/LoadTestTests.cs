using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using BraviNo.Tresi;
using Xunit;

namespace BraviNo.Tests
{
    public class LoadTestTests
    {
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

        [Fact]
        public void AConstantLoadCountsEveryResponse()
        {
            TestEnvironment.Ready();
            var boss = Boss("Add", Tuple.Create("1", "a"), Tuple.Create("2", "b"));
            boss.start(Setup(3, 6), PerfLoadMode.Constant);
            Assert.True(boss.isTestActive);
            WaitForEnd(boss, 30);
            var stat = boss.stat;
            Assert.Equal(3, stat.AgentCount);
            Assert.True(stat.TotalResp > 6, "responses: " + stat.TotalResp);
            Assert.Equal(0, stat.TotalErrors);
            Assert.True(stat.minResp <= stat.aveResp && stat.aveResp <= stat.maxResp);
            Assert.True(stat.TotalBytesReceived > 0 && stat.RatePerSec > 0);
        }

        [Fact]
        public void AnIncrementingLoadEndsWithTheAgentsItWasSetTo()
        {
            var boss = Boss("Ping");
            boss.start(Setup(4, 8), PerfLoadMode.Incrementing);
            WaitForEnd(boss, 30);
            Assert.Equal(4, boss.stat.AgentCount);
            Assert.Equal(0, boss.stat.TotalErrors);
        }

        [Fact]
        public void AFailingMethodCountsErrorsAndWritesThemToTheErrorFile()
        {
            var boss = Boss("Fail", Tuple.Create("'disk full'", "reason"));
            boss.start(Setup(2, 1), PerfLoadMode.Burst);
            WaitForEnd(boss, 30);
            Assert.True(boss.stat.TotalErrors > 0);
            Assert.Equal(0, boss.stat.TotalResp);
            Assert.Equal(boss.stat.TotalErrors, File.ReadAllLines(boss.errorFile).Count(l => l.Contains("disk full")));
        }

        [Fact]
        public void StopEndsARunningTestEarly()
        {
            var boss = Boss("Ping");
            boss.start(Setup(2, 60), PerfLoadMode.Constant);
            Thread.Sleep(1000);
            boss.stop();
            WaitForEnd(boss, 20);
            Assert.True(boss.stat.TestDuration.TotalSeconds < 20);
        }

        [Fact]
        public void TheLoadTestEditorRefusesToStartInLiteMode()
        {
            var hub = HubPool.connect(TestEnvironment.HubUrl, null, null).Item1.serverInfo.Single();
            var editor = new PerfEditorViewModel(TestEnvironment.HubUrl, hub, hub.data.Single(m => m.name == "Ping"));
            Assert.False(editor.HasCorrectOperationMode);
            editor.RunPerfCommand.Execute(null);
            Assert.False(editor.PerfBoss.isTestActive);
            Assert.True(editor.CanStartTest);
            Assert.Equal("Red", editor.StatusColor);
        }
    }
}
