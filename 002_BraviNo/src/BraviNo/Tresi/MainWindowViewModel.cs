/*
 * Drives the main window: it exposes the commands, status bar, trace levels and log document that
 * the shell binds to, adds tabs to the AvalonDock document pane, and shows license notices.
 * License state comes from LicenseBoss. Connection state comes from the last active connection in
 * HubPool, which the trace-level setter also reconfigures. Lisensya runs the license checks in
 * order, starting with the modal registration dialog, which closes itself on a timer before the
 * expiry and trial notices appear.
 */
namespace BraviNo.Tresi
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net.Http;
    using System.Windows;
    using System.Windows.Threading;
    using System.Windows.Media.Imaging;
    using System.Windows.Documents;
    using Microsoft.AspNet.SignalR.Client;
    using Microsoft.FSharp.Collections;
    using Microsoft.FSharp.Core;
    using Microsoft.FSharp.Control;
    using DataAccess;
    using Newtonsoft.Json;
    using Xceed.Wpf.AvalonDock.Layout;
    using ICSharpCode.AvalonEdit.Document;
    using System.Net.NetworkInformation;
    using System.Runtime.CompilerServices;
    using BraviNo.Licensing;

    [Serializable]
    public partial class MainWindowViewModel : ViewModelBase
    {
        internal FSharpOption<object> explorer;

        internal FSharpOption<object> console;

        internal TabDocument activeDocument;

        internal LayoutDocumentPane docPane;

        internal int connectionLimit;

        internal bool canRunLoadTest;

        internal bool canDiscover;

        internal HubMethodViewModel selectedHubMethodVM;

        internal bool isNotRegisteredLicense;

        internal string connectionImage;

        internal StatusBarInfo statusBarInfo;

        internal List<TraceLevels> traceLevels;

        internal TraceLevels selectedTrace;

        internal IDisposable openMethodDisposable;

        internal TextDocument logDocument;

        public bool HasActiveConnection
        {
            get {
                // The connection counts as active when the last active connection has a non-blank
                // URL, so an empty or whitespace URL reads as disconnected.
                return !string.IsNullOrWhiteSpace(HubPool.getLastActiveConnection().url);
            }
        }

        public TraceLevels SelectedTraceLevel
        {
            get { return this.selectedTrace; }
            set {
                // Tracing on the live connection is reconfigured only on a real change, and before
                // the field is stored, so reselecting the current level leaves the connection
                // untouched.
                if (value != this.selectedTrace) {
                    var conn = HubPool.getLastActiveConnection();                    
                    conn.Connection.SetupTrace(value);
                }
                this.RaiseAndSetIfChanged(ref this.selectedTrace, value);                               
            }
        }

        public bool IsNotRegisteredLicense
        {
            get { return this.isNotRegisteredLicense; }
            set
            {
                this.RaiseAndSetIfChanged(ref this.isNotRegisteredLicense, value);                
            }
        }

        public int ConnectionLimit
        {
            get { return connectionLimit; }
            set {
                this.RaiseAndSetIfChanged(ref this.connectionLimit, value);
            }
        }

        internal RelayCommand addLicenseCommand;

        public RelayCommand AddLicenseCommand
        {
          get { return this.addLicenseCommand; }
        }

        public StatusBarInfo StatusBar
        {
            get { return this.statusBarInfo; }
        }

        public List<TraceLevels> TraceLevels
        {
            get { return traceLevels; }
        }

        internal RelayCommand openJsCommand;

        public RelayCommand OpenJsCommand
        {
            get { return this.openJsCommand; }
        }

        internal RelayCommand openAboutComand;

        public RelayCommand OpenAboutComand
        {
          get { return this.openAboutComand; }
        }

        internal RelayCommand openHeadersCommand;

        public RelayCommand OpenHeadersCommand
        {
            get { return this.openHeadersCommand; }
        }

        internal RelayCommand configProxyComand;

        public RelayCommand ConfigProxyComand
        {
            get { return this.configProxyComand; }
        }

        internal RelayCommand openCookieCommand;

        public RelayCommand OpenCookieCommand
        {
            get { return this.openCookieCommand; }
        }

        internal RelayCommand openCertsCommand;

        public RelayCommand OpenCertificateCommand
        {
            get { return this.openCertsCommand; }
        }

      internal RelayCommand openLoadTestCommand;

      public RelayCommand OpenLoadTestCommand
      {
        get { return this.openLoadTestCommand; }
      }

      internal RelayCommand connectOrDisconnectComand;

      public RelayCommand ConnectOrDisconnectComand
      {
        get { return this.connectOrDisconnectComand; }
      }

        internal RelayCommand openCredentialsCommand;

        public RelayCommand OpenCredentialsCommand
        {
            get { return this.openCredentialsCommand; }
        }

        public void Dispose()
        {
            // Releases the subscription held in openMethodDisposable.
            this.openMethodDisposable.Dispose();
        }

        public TextDocument LogDocument { get { return this.logDocument; } }

        public string Title {
            get {
                try {
                    // Produces the form "Tresi <version> : <mode> Edition". If reading the current
                    // license throws, the title falls back to the name and version alone.
                    return "Tresi " + Utils.currentAssemblyVersion + " : " + LicenseBoss.currentLicense.Mode.ToString() + " Edition";
                }
                catch (Exception ex) {
                    return "Tresi " + Utils.currentAssemblyVersion;
                }                
            } 
        }

        public LayoutDocumentPane DocumentPane
        {
            get { return this.docPane; }
            set { this.docPane = value; }
        }

        public bool CanDiscover
        {
            get { return this.canDiscover; }
        }

        public string ConnectionImage
        {
            get { return this.connectionImage; }
            set { this.RaiseAndSetIfChanged(ref this.connectionImage, value); }
        }

        public LayoutContent ActiveDocument
        {
            // Reads the pane's selected content, so DocumentPane must be set before this property
            // is read or bound.
            get { return this.DocumentPane.SelectedContent; }
        }

        public bool CanRunLoadTest
        {
            get { return this.canRunLoadTest; }
            set { this.RaiseAndSetIfChanged(ref this.canRunLoadTest, value); }
        }

        public object Explorer
        {
            get { return this.explorer.Value; }
            set {
                // Assigning null stores null rather than an empty option. Any other object is
                // wrapped in Some and unwrapped again by the getter.
                if (value == null) {
                    this.explorer = null;
                }
                else {
                    this.explorer = FSharpOption<object>.Some(value);
                }
            }
        }

        public HubMethodViewModel SelectedHubMethodVM
        {
            get { return selectedHubMethodVM; }
            set
            {
                this.RaiseAndSetIfChanged(ref this.selectedHubMethodVM, value);
            }
        }

        internal RelayCommand discoverComand;

        public RelayCommand DiscoverComand
        {
          get { return this.discoverComand; }
        }

        public void Lisensya()
        {
            // The registration dialog is shown only when the license requires it. The expiry and
            // trial checks below run every time and decide for themselves whether to show
            // anything.
            if (LicenseBoss.currentLicense.MustRegister) {
                this.tryShowLicenseRegistration(LicenseBoss.currentLicense);
            }
            this.tryShowLicenseAboutToExpire(LicenseBoss.currentLicense);
            this.tryShowTrialLicenseRemaining(LicenseBoss.currentLicense);            
        }

        internal BitmapImage getImage(string image)
        {
            BitmapImage bitmapImage = new BitmapImage();
            bitmapImage.BeginInit();
            // A pack URI into the Images folder of the Tresi assembly. UriSource has to be set
            // between BeginInit and EndInit for the bitmap to load from it.
            bitmapImage.UriSource = new Uri(@"pack://application:,,,/Tresi;component/Images/" + image);
            bitmapImage.EndInit();
            return bitmapImage;
        }

        internal void tryAddTab(TabDocument tab, string tabId)
        {
            tab.ContentId = tabId;
            // In lite mode a tab is added only if no pane child already has the same ContentId, so
            // reopening the same tabId does nothing. Other editions add the tab every time, so
            // duplicate ids can build up.
            if (LicenseBoss.isLite) {
                var count = ((LayoutGroup<LayoutContent>)this.docPane).Children.Count(x => x.ContentId == tabId);
                if (count < 1) {
                    ((LayoutGroup<LayoutContent>)this.docPane).Children.Add(tab);
                }
            }
            else {
                ((LayoutGroup<LayoutContent>)this.docPane).Children.Add(tab);
            }          
        }

        internal void tryShowTrialLicenseRemaining(IBraviNoLicense lic)
        {
            if (lic.Mode == LicenseMode.Trial) {
                // The number of days from today to the end date. An end date three days ahead
                // gives 3 and the remaining-days message, while today or earlier gives 0 or less
                // and the expired message. Convert.ToInt32 rounds, so 0.6 of a day counts as 1.
                var diff = (lic.EndDate - DateTime.Today).TotalDays;
                if (Convert.ToInt32(diff) > 0) {
                    var msg = $"You have {diff} more days left before your Trial license expires.";
                    PrettyBoxView.show("Trial license notification", Log.NewInfo(msg));
                }
                else {
                    var msg = $"The trial period has expired. Tresi will now function in LITE mode.";
                    PrettyBoxView.show("Trial license notification", Log.NewInfo(msg));
                }
            }
    }

        internal void tryShowLicenseAboutToExpire(IBraviNoLicense lic)
        {
            // Trial licenses are left to the trial notice. Only non-trial licenses flagged as
            // about to expire get this message, and only while the rounded day count is above
            // zero.
            if (lic.IsAboutToExpire && lic.Mode != LicenseMode.Trial) {
                var diff = (lic.EndDate - DateTime.Today).TotalDays;
                if (Convert.ToInt32(diff) > 0) {
                    var msg = $"You have {diff} more days left before your {lic.Mode} license expires.  Please contact sales@vendor.example to renew.";
                    PrettyBoxView.show("Subscription/Support about to expire", Log.NewInfo(msg));
                }
            }
        }

        internal void tryShowLicenseRegistration(IBraviNoLicense lic)
        {
            var reg = RegisterLicenseView.create(lic);
            // The timer is created disabled and started only after its tick handler is attached.
            // It fires eight seconds in and closes the dialog.
            DispatcherTimer dispatcherTimer = new DispatcherTimer() { IsEnabled = false };
            dispatcherTimer.Interval = TimeSpan.FromSeconds(8.0);
            dispatcherTimer.Tick += (sender, args) => {
                try
                {
                    // Stopping the timer first makes the tick run only once. The dispatcher keeps
                    // pumping while ShowDialog blocks, which lets this tick close the open dialog.
                    dispatcherTimer.Stop();
                    reg.Close();
                }
                catch (Exception exception)
                {
                }
            };
            dispatcherTimer.Start();
            // The dialog is owned by the main window so it stays above it. ShowDialog returns once
            // the user or the timer closes it.
            reg.Owner = Application.Current.MainWindow;
            bool? nullable = reg.ShowDialog();
        }
        
    }

}
