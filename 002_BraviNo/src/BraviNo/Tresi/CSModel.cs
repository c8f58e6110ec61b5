/*
 * Holds the settings and chart data for a load-test view. PerfSetup keeps six count and timing
 * settings behind change-notifying properties. It also offers three preset methods, each putting a
 * different subset of those settings back to its starting value. AvePlot and RatesPlot each own
 * lists of points and OxyPlot models whose line series use those same lists as their ItemsSource.
 * A new point appears only after it is added to its list and the owning model is redrawn with
 * InvalidatePlot(true). The Reset methods clear the lists in place, so the attached series show
 * empty lines on the next redraw.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;

namespace BraviNo.Tresi
    {
    [Serializable]
    public class PerfSetup : ViewModelBase
        {
        /// <summary>
        /// These are the starting values. DefaultConstantLoad writes these same six numbers back,
        /// so a change here has to be repeated there and in the two other presets.
        /// </summary>
        int agentCount = 5;
        int agentCreationIntervalInMsec = 1000;
        int invokeIntervalMsec = 1000;
        int testDurationInSec = 120;

        /// <summary>
        /// Only DefaultConstantLoad and DefaultBurstLoad write the two burst settings.
        /// </summary>
        int burstDurationInSec = 60;
        int burstIntervalInMsec = 10000;

        /// <summary>
        /// Each setter passes its own property name to RaiseAndSetIfChanged. The string has to
        /// match the property name exactly for a WPF binding to react to the change.
        /// </summary>
        public int AgentCount
            {
            get { return agentCount; }
            set { RaiseAndSetIfChanged(ref agentCount, value, "AgentCount"); }
            }
        public int AgentCreationIntervalInMsec
            {
            get { return agentCreationIntervalInMsec; }
            set { RaiseAndSetIfChanged(ref agentCreationIntervalInMsec, value, "AgentCreationIntervalInMsec"); }
            }

        public int InvokeIntervalMsec
            {
            get { return invokeIntervalMsec; }
            set { RaiseAndSetIfChanged(ref invokeIntervalMsec, value, "InvokeIntervalMsec"); }
            }

        public int TestDurationInSec
            {
            get { return testDurationInSec; }
            set { RaiseAndSetIfChanged(ref testDurationInSec, value, "TestDurationInSec"); }
            }
        public int BurstDurationInSec
            {
            get { return burstDurationInSec; }
            set { RaiseAndSetIfChanged(ref burstDurationInSec, value, "BurstDurationInSec"); }
            }
        public int BurstIntervalInMsec
            {
            get { return burstIntervalInMsec; }
            set { RaiseAndSetIfChanged(ref burstIntervalInMsec, value, "BurstIntervalInMsec"); }
            }
        /// <summary>
        /// Puts all six settings back to their starting values: 5 agents, 1000 ms creation and
        /// invoke intervals, a 120 s run, and a 60 s burst every 10000 ms. It writes the fields
        /// directly through RaiseAndSetIfChanged, with the same names the setters use.
        /// </summary>
        public void DefaultConstantLoad()
            {
            RaiseAndSetIfChanged(ref agentCount, 5, "AgentCount");
            RaiseAndSetIfChanged(ref invokeIntervalMsec, 1000, "InvokeIntervalMsec");
            RaiseAndSetIfChanged(ref testDurationInSec, 120, "TestDurationInSec");
            RaiseAndSetIfChanged(ref agentCreationIntervalInMsec, 1000, "AgentCreationIntervalInMsec");
            RaiseAndSetIfChanged(ref burstDurationInSec, 60, "BurstDurationInSec");
            RaiseAndSetIfChanged(ref burstIntervalInMsec, 10000, "BurstIntervalInMsec");
            }

        /// <summary>
        /// Resets only the agent count, creation interval, invoke interval and duration. A burst
        /// duration set earlier to 30, for example, is still 30 afterwards.
        /// </summary>
        public void DefaultIncrementingLoad()
            {
            RaiseAndSetIfChanged(ref agentCount, 5, "AgentCount");
            RaiseAndSetIfChanged(ref agentCreationIntervalInMsec, 1000, "AgentCreationIntervalInMsec");
            RaiseAndSetIfChanged(ref invokeIntervalMsec, 1000, "InvokeIntervalMsec");
            RaiseAndSetIfChanged(ref testDurationInSec, 120, "TestDurationInSec");

            }

        /// <summary>
        /// Resets the agent count, both burst settings and the duration. The creation and invoke
        /// intervals keep whatever values they already had.
        /// </summary>
        public void DefaultBurstLoad()
            {
            RaiseAndSetIfChanged(ref agentCount, 5, "AgentCount");
            RaiseAndSetIfChanged(ref burstDurationInSec, 60, "BurstDurationInSec");
            RaiseAndSetIfChanged(ref burstIntervalInMsec, 10000, "BurstIntervalInMsec");
            RaiseAndSetIfChanged(ref testDurationInSec, 120, "TestDurationInSec");
            }
        }

    [Serializable]
    public class AvePlot
        {
        /// <summary>
        /// These are the backing lists for the two lines. The series keep references to these exact
        /// objects, so the lists must be changed in place with Add or Clear and never swapped for
        /// new lists.
        /// </summary>
        List<DatePoint> aveLifetimePoints = new List<DatePoint>();
        List<DatePoint> aveQueuetimePoints = new List<DatePoint>();

        /// <summary>
        /// The value axis sits on the left with its floor fixed at -1, so a 0 ms average is drawn
        /// just above the bottom edge. The 0.1 padding leaves a tenth of the range free at the top.
        /// The time axis labels ticks as minutes:seconds, so 1:02:05 and 0:02:05 get the same
        /// label.
        /// </summary>
        PlotModel aveLifeTimePlotModel =
            new PlotModel
            {
                Title = "Average Lifetime (ms)",
                TitleFontSize = 14,
                IsLegendVisible = true,
                Axes =
                        {
                            new OxyPlot.Axes.LinearAxis
                                {
                                    Title = "Value",
                                    MajorGridlineStyle = LineStyle.Solid,
                                    MinorGridlineStyle = LineStyle.Dot,
                                    Position = OxyPlot.Axes.AxisPosition.Left,
                                    IsAxisVisible = true, MaximumPadding = 0.1, MinimumPadding = 0.1,
                                    Minimum = -1
                                },
                            new OxyPlot.Axes.DateTimeAxis
                                {
                                    Title = "Time",
                                    MajorGridlineStyle = LineStyle.Solid,
                                    MinorGridlineStyle = LineStyle.Dot,
                                    Position = OxyPlot.Axes.AxisPosition.Bottom,
                                    StringFormat = "mm:ss", IsZoomEnabled = true,
                                    MaximumPadding = 0.1, MinimumPadding = 0.1
                                }
                        }
            };

        /// <summary>
        /// Same axes and styling as the lifetime model; only the title differs.
        /// </summary>
        PlotModel aveQueueTimePlotModel =
            new PlotModel
            {
                Title = "Average Queuetime (ms)",
                TitleFontSize = 14,
                IsLegendVisible = true,
                Axes =
                        {
                            new OxyPlot.Axes.LinearAxis
                                {
                                    Title = "Value",
                                    MajorGridlineStyle = LineStyle.Solid,
                                    MinorGridlineStyle = LineStyle.Dot,
                                    Position = OxyPlot.Axes.AxisPosition.Left,
                                    IsAxisVisible = true, MaximumPadding = 0.1, MinimumPadding = 0.1,
                                    Minimum = -1
                                },
                            new OxyPlot.Axes.DateTimeAxis
                                {
                                    Title = "Time",
                                    MajorGridlineStyle = LineStyle.Solid,
                                    MinorGridlineStyle = LineStyle.Dot,
                                    Position = OxyPlot.Axes.AxisPosition.Bottom,
                                    StringFormat = "mm:ss", IsZoomEnabled = true,
                                    MaximumPadding = 0.1, MinimumPadding = 0.1
                                }
                        }
            };

        /// <summary>
        /// Each plot shows a line over its list.
        /// </summary>
        public AvePlot()
            {
            // Both series are attached before any data arrives, so later points show up without
            // any further setup of the models.
            aveLifeTimePlotModel.Series.Add(lineOver(aveLifetimePoints, "Lifetime"));
            aveQueueTimePlotModel.Series.Add(lineOver(aveQueuetimePoints, "Queue time"));
            }

        /// <summary>
        /// A line over a list of time points; it reads the list again whenever its plot is
        /// invalidated with true.
        /// </summary>
        internal static LineSeries lineOver(List<DatePoint> points, string title) =>
            new LineSeries { Title = title, ItemsSource = points, Mapping = p => new DataPoint(DateTimeAxis.ToDouble(((DatePoint)p).dt), ((DatePoint)p).value) };

        /// <summary>
        /// Appends one average and makes the lifetime plot reread its list. For example, a point
        /// with value 42 at 00:30 is drawn at x 00:30, y 42.
        /// </summary>
        public void AddAveLifetimePoint(DatePoint p)
            {
            aveLifetimePoints.Add(p);
            aveLifeTimePlotModel.InvalidatePlot(true);
            }

        /// <summary>
        /// Works the same way for the queue-time list and its plot.
        /// </summary>
        public void AddAveQueuetimePoint(DatePoint p)
            {
            aveQueuetimePoints.Add(p);
            aveQueueTimePlotModel.InvalidatePlot(true);
            }

        /// <summary>
        /// Empties both lists in place and redraws both plots. The series stay attached, so the
        /// next added point starts a fresh line.
        /// </summary>
        public void Reset()
            {
            aveLifetimePoints.Clear();
            aveQueuetimePoints.Clear();
            aveQueueTimePlotModel.InvalidatePlot(true);
            aveLifeTimePlotModel.InvalidatePlot(true);
            }

        public PlotModel AveQueueTimePlotModel
            {
            get
                {
                return aveQueueTimePlotModel;
                }
            }

        public PlotModel AveLifeTimePlotModel
            {
            get
                {
                return aveLifeTimePlotModel;
                }
            }

        /// <summary>
        /// Builds a separate model with the same two axes as the fields above, titled plotTitle and
        /// holding only the given series. Each call returns a new model instance.
        /// </summary>
        internal PlotModel createPlotModel(string plotTitle, Series series)
            {
            var plotModel =
                new PlotModel
                {
                    Title = plotTitle,
                    TitleFontSize = 14,
                    IsLegendVisible = true,
                    Axes =
                            {
                                new OxyPlot.Axes.LinearAxis
                                    {
                                        Title = "Value",
                                        MajorGridlineStyle = LineStyle.Solid,
                                        MinorGridlineStyle = LineStyle.Dot,
                                        Position = OxyPlot.Axes.AxisPosition.Left,
                                        IsAxisVisible = true, MaximumPadding = 0.1, MinimumPadding = 0.1,
                                        Minimum = -1
                                    },
                                new OxyPlot.Axes.DateTimeAxis
                                    {
                                        Title = "Time",
                                        MajorGridlineStyle = LineStyle.Solid,
                                        MinorGridlineStyle = LineStyle.Dot,
                                        Position = OxyPlot.Axes.AxisPosition.Bottom,
                                        StringFormat = "mm:ss", IsZoomEnabled = true,
                                        MaximumPadding = 0.1, MinimumPadding = 0.1
                                    }
                            }
                };
            plotModel.Series.Add(series);
            return plotModel;
            }

        }

    [Serializable]
    public class RatesPlot
        {
        /// <summary>
        /// Per-second lists, one for each of the three counter lines.
        /// </summary>
        List<DatePoint> createdPerSecPoints = new List<DatePoint>();
        List<DatePoint> abortedPerSecPoints = new List<DatePoint>();
        List<DatePoint> failedPerSecPoints = new List<DatePoint>();

        /// <summary>
        /// sizePerSecPoints keeps the dated samples, while the size line reads
        /// sizePerAgentCountPoints, which holds one x/y pair per sample.
        /// </summary>
        List<DatePoint> sizePerSecPoints = new List<DatePoint>();
        List<XyPoint> sizePerAgentCountPoints = new List<XyPoint>();

        /// <summary>
        /// This model defines axes only; the constructor adds no series to it.
        /// </summary>
        PlotModel ratePerUserPlotModel =
            new PlotModel
            {
                Title = "Per agent Incoming rate",
                TitleFontSize = 14,
                IsLegendVisible = true,
                Axes =
                        {
                            new OxyPlot.Axes.LinearAxis
                                {
                                    Title = "Incoming rate",
                                    MajorGridlineStyle = LineStyle.Solid,
                                    MinorGridlineStyle = LineStyle.Dot,
                                    Position = OxyPlot.Axes.AxisPosition.Left,
                                    IsAxisVisible = true, MaximumPadding = 0.1, MinimumPadding = 0.1,
                                    Minimum = -1
                                },
                            new OxyPlot.Axes.DateTimeAxis
                                {
                                    Title = "Time",
                                    MajorGridlineStyle = LineStyle.Solid,
                                    MinorGridlineStyle = LineStyle.Dot,
                                    Position = OxyPlot.Axes.AxisPosition.Bottom,
                                    StringFormat = "mm:ss", IsZoomEnabled = true,
                                    MaximumPadding = 0.1, MinimumPadding = 0.1
                                }
                        }
            };

        /// <summary>
        /// Two value axes are placed on the left (size and time), with agent count along the
        /// bottom. The time axis has zoom turned off.
        /// </summary>
        PlotModel sizePlotModel =
            new PlotModel
            {
                Title = "Size on Procotol Buffers",
                TitleFontSize = 14,
                IsLegendVisible = true,
                Axes =
                        {
                            new OxyPlot.Axes.LinearAxis
                                {
                                    Title = "Size (Bytes)",
                                    MajorGridlineStyle = LineStyle.Solid,
                                    MinorGridlineStyle = LineStyle.Dot,
                                    Position = OxyPlot.Axes.AxisPosition.Left,
                                    IsAxisVisible = true, MaximumPadding = 0.1, MinimumPadding = 0.1,
                                    Minimum = -1
                                },
                            new OxyPlot.Axes.LinearAxis
                                {
                                    Title = "Agent count",
                                    MajorGridlineStyle = LineStyle.Solid,
                                    MinorGridlineStyle = LineStyle.Dot,
                                    Position = OxyPlot.Axes.AxisPosition.Bottom,
                                    IsZoomEnabled = true,
                                    MaximumPadding = 0.1, MinimumPadding = 0.1
                                },
                            new OxyPlot.Axes.DateTimeAxis
                                {
                                    Title = "Time",
                                    MajorGridlineStyle = LineStyle.Solid,
                                    MinorGridlineStyle = LineStyle.Dot,
                                    Position = OxyPlot.Axes.AxisPosition.Left,
                                    StringFormat = "mm:ss", IsZoomEnabled = false,
                                    MaximumPadding = 0.1, MinimumPadding = 0.1
                                }
                        }
            };

        /// <summary>
        /// Three value axes: created and aborted on the left, failed on the right, plus a time axis
        /// along the bottom. Each value axis starts at -1.
        /// </summary>
        PlotModel perfCounterPlotModel =
            new PlotModel
            {
                Title = "Performance Counters",
                TitleFontSize = 14,
                IsLegendVisible = true,
                Axes =
                        {
                            new OxyPlot.Axes.LinearAxis
                                {
                                    Title = "Created Rate",
                                    MajorGridlineStyle = LineStyle.Solid,
                                    MinorGridlineStyle = LineStyle.Dot,
                                    Position = OxyPlot.Axes.AxisPosition.Left,
                                    IsAxisVisible = true,
                                    MaximumPadding = 0.1, MinimumPadding = 0.1,
                                    TextColor = new OxyColor(),
                                    Minimum = -1
                                },
                            new OxyPlot.Axes.LinearAxis
                                {
                                    Title = "Failed Rate",
                                    MajorGridlineStyle = LineStyle.Solid,
                                    MinorGridlineStyle = LineStyle.Dot,
                                    Position = OxyPlot.Axes.AxisPosition.Right,
                                    IsAxisVisible = true,
                                    MaximumPadding = 0.1, MinimumPadding = 0.1,
                                    TextColor = new OxyColor(),
                                    Minimum = -1
                                },
                            new OxyPlot.Axes.LinearAxis
                                {
                                    Title = "Aborted Rate",
                                    MajorGridlineStyle = LineStyle.Solid,
                                    MinorGridlineStyle = LineStyle.Dot,
                                    Position = OxyPlot.Axes.AxisPosition.Left,
                                    IsAxisVisible = true,
                                    MaximumPadding = 0.1, MinimumPadding = 0.1,
                                    TextColor = new OxyColor(),
                                    Minimum = -1
                                },
                            new OxyPlot.Axes.DateTimeAxis
                                {
                                    Title = "Time",
                                    MajorGridlineStyle = LineStyle.Solid,
                                    MinorGridlineStyle = LineStyle.Dot,
                                    Position = OxyPlot.Axes.AxisPosition.Bottom,
                                    StringFormat = "mm:ss", IsZoomEnabled = true,
                                    MaximumPadding = 0.1, MinimumPadding = 0.1
                                }
                        }
            };

        /// <summary>
        /// The counters plot shows a line each for created, aborted and failed; the size plot the
        /// size against the agent count.
        /// </summary>
        public RatesPlot()
            {
            // The three counter lines come from AvePlot.lineOver, so they read their lists the
            // same way the average lines do.
            perfCounterPlotModel.Series.Add(AvePlot.lineOver(createdPerSecPoints, "Created"));
            perfCounterPlotModel.Series.Add(AvePlot.lineOver(abortedPerSecPoints, "Aborted"));
            perfCounterPlotModel.Series.Add(AvePlot.lineOver(failedPerSecPoints, "Failed"));
            // The size line maps each XyPoint directly, with no date conversion: agent count on x
            // and size on y.
            sizePlotModel.Series.Add(new LineSeries { Title = "Size", ItemsSource = sizePerAgentCountPoints, Mapping = p => new DataPoint(((XyPoint)p).xValue, ((XyPoint)p).yValue) });
            }

        /// <summary>
        /// Appends the point and redraws the counters plot. That redraw rereads all three counter
        /// lists, not only the created one.
        /// </summary>
        public void AddCreatedPerSecPoint(DatePoint p)
            {
            createdPerSecPoints.Add(p);
            perfCounterPlotModel.InvalidatePlot(true);
            }

        /// <summary>
        /// Appends to the list read by the Aborted line. The line reflects the point the next time
        /// the counters plot is redrawn with true.
        /// </summary>
        public void AddAbortedPerSecPoint(DatePoint p)
            {
            abortedPerSecPoints.Add(p);
            }

        /// <summary>
        /// Appends to the list read by the Failed line. It is picked up when the counters plot is
        /// next redrawn with true.
        /// </summary>
        public void AddFailedPerSecPoint(DatePoint p)
            {
            failedPerSecPoints.Add(p);
            }

        /// <summary>
        /// Records one size sample twice: as an x/y pair keyed by agentCount for the size line, and
        /// as the dated point itself. With agentCount 5 and p.value 320, the size line gains (5,
        /// 320). The per-agent rate plot and the size plot are then both redrawn.
        /// </summary>
        public void AddSizePerSecPoint(int agentCount, DatePoint p)
            {
            sizePerAgentCountPoints.Add(new XyPoint { xValue = Convert.ToDouble(agentCount), yValue = p.value });
            sizePerSecPoints.Add(p);

            ratePerUserPlotModel.InvalidatePlot(true);
            sizePlotModel.InvalidatePlot(true);
            }

        /// <summary>
        /// Clears all five lists in place and redraws the counters and size plots. Their lines go
        /// empty but stay bound to the same lists.
        /// </summary>
        public void Reset()
            {
            sizePerAgentCountPoints.Clear();

            createdPerSecPoints.Clear();
            failedPerSecPoints.Clear();
            abortedPerSecPoints.Clear();

            sizePerSecPoints.Clear();

            perfCounterPlotModel.InvalidatePlot(true);
            sizePlotModel.InvalidatePlot(true);
            }

        /// <summary>
        /// Returns the same model instance each time, so a view bound to it sees every later
        /// redraw.
        /// </summary>
        public PlotModel RatePerUserPlotModel
            {
            get
                {
                return ratePerUserPlotModel;
                }
            }

        public PlotModel PerfCounterPlotModel
            {
            get
                {
                return perfCounterPlotModel;
                }
            }

        public PlotModel SizePlotModel
            {
            get
                {
                return sizePlotModel;
                }
            }

        }
    }
