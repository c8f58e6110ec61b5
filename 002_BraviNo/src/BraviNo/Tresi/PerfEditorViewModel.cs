/*
 * Backs a performance-test editor tab for one hub function, exposing the hub, function,
 * parameters, request document, rate and average plots and summary statistics to bound views.
 * Three load-strategy flags are kept mutually exclusive by their setters. Whether a test can
 * start, stop or show errors is read live from the PerfBoss's active flag and error total rather
 * than stored here. The run, stop and view-errors commands are held as fields, and the tab's
 * global F-key handler routes F5 to the run command and F1 to online help.
 */
using System;
using System.Collections.ObjectModel;
using System.Resources;
using System.Collections.Concurrent;
using OxyPlot;
using OxyPlot.Series;
using OxyPlot.Axes;
using ICSharpCode.AvalonEdit.Document;
using System.Windows.Input;
using System.IO.Pipes;
using ICSharpCode.AvalonEdit.Folding;
using System.Windows.Threading;
using BraviNo.Tresi;

namespace BraviNo.Tresi
{
    [Serializable]
    public partial class PerfEditorViewModel : ViewModelBase, ITabContent
    {
        internal string url;
        internal HubInfo hubInfo;
        internal ObservableCollection<Parameter> parameters;
        internal string statusColor;
        internal string responseElapsed;
        internal FunctionInfo funcInfo;
        internal string name;
        internal bool isCallInProgress;
        // Load Testing Parameters UI
        internal string selectedStrategy;
        /// <summary>
        /// At most one of these three strategy flags should be true; each public setter clears the
        /// other two before storing its own value.
        /// </summary>
        internal bool isIncrementingLoadChecked;
        internal bool isConstantLoadChecked;
        internal bool isBurstLoadChecked;
        // Supporting Loadtesting
        internal bool hasCorrectOperationMode;
        internal RatesPlot ratesPlot;
        internal AvePlot avePlot;
        internal PerfBoss perfBoss;
        internal ResourceManager resourceMgr;
        internal PerfSetup perfSetup;
        internal ObservableCollection<PerfStat> summaryStat;
        internal TextDocument reqDoc;
        internal TextDocument respDoc;
        internal string respText;
        internal FoldingManager foldingManager;
        internal DispatcherTimer foldingUpdateTimer;
        internal RelayCommand stopPerfCommand;
        internal RelayCommand viewErrorFileCommand;
        internal RelayCommand runPerfCommand;

        public bool HasCorrectOperationMode { get { return this.hasCorrectOperationMode; } }
        /// <summary>
        /// Both argument checks dereference funcInfo and its args array, so they require
        /// FunctionInfo to be set with a non-null args array.
        /// </summary>
        public bool MethodHasNoArguments { get { return this.funcInfo.args.Length == 0; } }
        public PerfSetup PerfSetup { get { return this.perfSetup; } }
        public bool MethodHasArguments { get { return this.funcInfo.args.Length > 0; } }
        public bool IsIncrementingLoadChecked
        {
            get { return this.isIncrementingLoadChecked; }
            set
            {
                // Turning this on clears the other two through their setters, which pass false and
                // so do not cascade back here; turning it off touches only this flag, so all three
                // can end up false.
                if (value)
                {
                    this.IsConstantLoadChecked = false;
                    this.IsBurstLoadChecked = false;
                }
                this.RaiseAndSetIfChanged(ref this.isIncrementingLoadChecked, value, "IsIncrementingLoadChecked");
            }
        }
        public bool IsConstantLoadChecked
        {
            get { return this.isConstantLoadChecked; }
            set
            {
                if (value)
                {
                    this.IsBurstLoadChecked = false;
                    this.IsIncrementingLoadChecked = false;
                }
                this.RaiseAndSetIfChanged(ref this.isConstantLoadChecked, value, "IsConstantLoadChecked");
            }
        }
        public bool IsBurstLoadChecked
        {
            get { return this.isBurstLoadChecked; }
            set
            {
                if (value)
                {
                    this.IsIncrementingLoadChecked = false;
                    this.IsConstantLoadChecked = false;
                }
                this.RaiseAndSetIfChanged(ref this.isBurstLoadChecked, value, "IsBurstLoadChecked");
            }
        }
        public string StatusColor
        {
            get { return statusColor; }
            set { this.RaiseAndSetIfChanged(ref this.statusColor, value, "StatusColor"); }
        }
        public string ResponseElapsed
        {
            get { return this.responseElapsed; }
            set { this.RaiseAndSetIfChanged(ref this.responseElapsed, value, "ResponseElapsed"); }
        }
        public string Url { get { return url; } }
        public FoldingManager FoldingManager
        {
            get { return this.foldingManager; }
            // Assigning a manager starts the folding update timer, so foldingUpdateTimer must
            // already exist; this setter raises no change notification.
            set { this.foldingManager = value; this.foldingUpdateTimer.Start(); }
        }
        public ObservableCollection<Parameter> Parameters { get { return parameters; } }
        public RatesPlot RatesPlot { get { return ratesPlot; } }
        public AvePlot AvePlot { get { return avePlot; } }
        public ObservableCollection<PerfStat> SummaryStat { get { return summaryStat; } }
        public PerfBoss PerfBoss { get { return perfBoss; } }
        public HubInfo HubInfo { get { return hubInfo; } }
        public FunctionInfo FunctionInfo
        {
            get { return this.funcInfo; }
            set { this.RaiseAndSetIfChanged(ref this.funcInfo, value, "FunctionInfo"); }
        }
        public TextDocument RequestDocument
        {
            get { return this.reqDoc; }
            set { this.RaiseAndSetIfChanged(ref this.reqDoc, value, "RequestDocument"); }
        }
        public string Name
        {
            get { return this.name; }
            set { this.RaiseAndSetIfChanged(ref this.name, value, "Name"); }
        }
        /// <summary>
        /// These Can* values have no backing field; each read recomputes them from perfBoss, which
        /// must be non-null.
        /// </summary>
        public bool CanViewErrors { get { return (this.perfBoss.stat.totalErrors > 0); } }
        public bool CanStopTest { get { return this.perfBoss.isTestActive; } }
        /// <summary>
        /// Defined as the negation of CanStopTest, so exactly one of the two is true at any read.
        /// </summary>
        public bool CanStartTest { get { return !this.CanStopTest; } }
        public RelayCommand ViewErrorFileCommand { get { return this.viewErrorFileCommand; } }
        public RelayCommand RunPerfCommand { get { return this.runPerfCommand; } }
        public RelayCommand StopPerfCommand { get { return this.stopPerfCommand; } }

        // Allow a global Function keyboard handler that point here
        void ITabContent.GlobalFKeyHandler(Key key)
        {
            // F5 calls Execute on the run command with a null parameter and no CanExecute check;
            // F1 opens the online help page; every other key is ignored.
            if (key == Key.F5) ((ICommand)this.runPerfCommand).Execute(null);
            else if (key == Key.F1) Help.openOnlineHelp("http://www.vendor.example/wcf/learn-more-tresi.aspx");
        }
    }
}
