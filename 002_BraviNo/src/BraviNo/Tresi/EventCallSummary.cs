/*
 * Holds call statistics for an event as a serializable view model; each setter stores its value
 * through RaiseAndSetIfChanged, while reads only go through the internal fields.
 */
using System;
using BraviNo.Tresi;

namespace BraviNo.Tresi
{
    [Serializable]
    public class EventCallSummary : ViewModelBase
    {
        internal double ave, min, max, totalCalls;

        public double Average { set { this.RaiseAndSetIfChanged(ref this.ave, value, "Average"); } }
        public double Minimum { set { this.RaiseAndSetIfChanged(ref this.min, value, "Minimum"); } }
        public double Maximum { set { this.RaiseAndSetIfChanged(ref this.max, value, "Maximum"); } }
        public double TotalCalls { set { this.RaiseAndSetIfChanged(ref this.totalCalls, value, "TotalCalls"); } }
    }
}
