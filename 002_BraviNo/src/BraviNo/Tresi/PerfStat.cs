/*
 * Holds performance counters (bytes sent and received, minimum, maximum and average response,
 * response and error counts, a rate and an agent count) and a stopwatch, and exposes them as
 * properties that raise change notifications. Every setter stores its value but raises
 * notifications only while canUpdate is true. A caller can therefore update many figures silently
 * and then publish them all at once with RaiseAllProperty. Reset zeroes every figure through the
 * setters and resets the stopwatch.
 */
using System;
using System.Diagnostics;

namespace BraviNo.Tresi
{
    [Serializable]
    public class PerfStat : ViewModelBase
    {
        /// <summary>
        /// Controls every setter's notifications: when false, values still change but bound views
        /// are not told until RaiseAllProperty runs.
        /// </summary>
        internal bool canUpdate;
        internal long totalBytesSent;
        internal long totalBytesReceived;
        internal double minResp;
        internal double maxResp;
        internal double aveResp;
        internal int totalResp;
        internal int totalErrors;
        internal double ratePerSec;
        internal int agentCount;
        /// <summary>
        /// This class never creates the stopwatch, so it must hold an instance before StartWatch,
        /// StopWatch, Resetwatch, TestDuration or Reset is used.
        /// </summary>
        internal Stopwatch testStopwatch;

        public void StartWatch()
        {
            testStopwatch.Start();
        }

        public void StopWatch()
        {
            testStopwatch.Stop();
        }

        public void Resetwatch()
        {
            testStopwatch.Reset();
        }

        /// <summary>
        /// Read live from the stopwatch, but neither a setter nor RaiseAllProperty raises a change
        /// for it, so bound views are not told when it advances.
        /// </summary>
        public TimeSpan TestDuration
        {
            get
            {
                return testStopwatch.Elapsed;
            }
        }

        public long TotalBytesSent
        {
            get { return totalBytesSent; }
            set
            {
                if (totalBytesSent != value)
                {
                    totalBytesSent = value;
                }
                // Notifies even when the value did not change. TotalKBytesSent is raised as well
                // because its text is built from totalBytesSent.
                if (canUpdate)
                {
                    OnPropertyChanged("TotalBytesSent");
                    OnPropertyChanged("TotalKBytesSent");
                }
            }
        }

        public string TotalKBytesSent
        {
            get
            {
                // For example, 2,097,152 bytes gives kb = 2048, which is over the limit below, so
                // the result is "2 MB".
                var kb = Math.Round(Convert.ToDouble(totalBytesSent) / 1024, 2);
                // Convert.ToInt32 rounds to the nearest whole number. So 1024.4 KB stays "1024.4
                // KB", while 1024.6 KB rounds to 1025 and is shown as "1 MB".
                if (Convert.ToInt32(kb) > 1024)
                {
                    var mb = Math.Round(Convert.ToDouble(totalBytesSent) / (1024 * 1024), 2);
                    return String.Format("{0} MB", mb);
                }
                else
                    return String.Format("{0} KB", kb);
            }
        }
    
        public long TotalBytesReceived
        {
            get { return totalBytesReceived; }
            set
            {
                if (totalBytesReceived != value)
                {
                    totalBytesReceived = value;
                }
                if (canUpdate)
                {
                    OnPropertyChanged("TotalBytesReceived");
                }
            }
        }

        public double MinResp
        {
            // Rounding happens only on read, so the stored value keeps full precision; for
            // example, 12.36 is shown as 12.4.
            get { return Math.Round(minResp, 1); }
            set
            {
                if (minResp != value)
                {
                    minResp = value;
                }
                if (canUpdate)
                {
                    OnPropertyChanged("MinResp");
                }
            }
        }

        public double MaxResp
        {
            get { return Math.Round(maxResp, 1); }
            set
            {
                if (maxResp != value)
                {
                    maxResp = value;
                }
                if (canUpdate)
                {
                    OnPropertyChanged("MaxResp");
                }
            }
        }

        public double AveResp
        {
            get { return Math.Round(aveResp, 1); }
            set
            {
                if (aveResp != value)
                {
                    aveResp = value;
                }
                if (canUpdate)
                {
                    OnPropertyChanged("AveResp");
                }
            }
        }

        public int TotalResp
        {
            get { return totalResp; }
            set
            {
                if (totalResp != value)
                {
                    totalResp = value;
                }
                if (canUpdate)
                {
                    OnPropertyChanged("TotalResp");
                }
            }
        }

        public int TotalErrors
        {
            get { return totalErrors; }
            set
            {
                if (totalErrors != value)
                {
                    totalErrors = value;
                }
                if (canUpdate)
                {
                    OnPropertyChanged("TotalErrors");
                }
            }
        }

        public double RatePerSec
        {
            get { return ratePerSec; }
            set
            {
                if (ratePerSec != value)
                {
                    ratePerSec = value;
                }
                if (canUpdate)
                {
                    OnPropertyChanged("RatePerSec");
                }
            }
        }

        public int AgentCount
        {
            get { return agentCount; }
            set
            {
                if (agentCount != value)
                {
                    agentCount = value;
                }
                if (canUpdate)
                {
                    OnPropertyChanged("AgentCount");
                }
            }
        }

        /// <summary>
        /// Raises every figure regardless of canUpdate and leaves out TestDuration.
        /// </summary>
        public void RaiseAllProperty()
        {
            OnPropertyChanged("MinResp");
            OnPropertyChanged("MaxResp");
            OnPropertyChanged("TotalResp");
            OnPropertyChanged("AveResp");
            OnPropertyChanged("RatePerSec");
            OnPropertyChanged("AgentCount");
            OnPropertyChanged("TotalErrors");
            OnPropertyChanged("TotalBytesReceived");
            OnPropertyChanged("TotalBytesSent");
            OnPropertyChanged("TotalKBytesSent");
        }

        public void Reset()
        {
            // Goes through the setters, so notifications fire if canUpdate is true; canUpdate
            // itself is left as it is.
            AgentCount = 0;
            AveResp = 0;
            MaxResp = 0;
            MinResp = 0;
            RatePerSec = 0;
            testStopwatch.Reset();
            TotalBytesReceived = 0;
            TotalBytesSent = 0;
            TotalErrors = 0;
            TotalResp = 0;
        }
    }
}
