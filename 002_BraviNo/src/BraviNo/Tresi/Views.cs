/*
 * Turns inline XAML strings into WPF windows and controls at run time and connects them to view
 * models. Dialogs.load swaps the NAMESPACES placeholder for the prefix declarations and wraps the
 * markup in a XamlFile, whose Root and GetChild give access to the element tree. Dialogs.dialog
 * adds a DataContext and hooks the buttons named okButton and cancelButton, and Dialogs.show opens
 * a window modally over the main window. The explorer views forward tree selection and double
 * clicks to their view models. MainWindowView hosts the explorer controls it is given and forwards
 * key presses to the view model of the selected document tab.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using BraviNo.Licensing;
using FSharpx.TypeProviders.XamlProvider;
using Microsoft.Win32;

namespace BraviNo.Tresi
{
    /// <summary>
    /// Loads the views' XAML and shows dialogs and file pickers.
    /// </summary>
    internal static class Dialogs
    {
        /// <summary>
        /// Declares the default WPF namespace plus the x, avalonEdit and oxy prefixes. Markup that
        /// uses any other prefix fails to parse, so a new control library needs its prefix added
        /// here.
        /// </summary>
        internal const string Namespaces = @"xmlns=""http://schemas.microsoft.com/winfx/2006/xaml/presentation"" xmlns:x=""http://schemas.microsoft.com/winfx/2006/xaml"" xmlns:avalonEdit=""http://icsharpcode.net/sharpdevelop/avalonedit"" xmlns:oxy=""clr-namespace:OxyPlot.Wpf;assembly=OxyPlot.Wpf""";

        /// <summary>
        /// Replace swaps every occurrence of NAMESPACES, not just the one in the root tag. The word
        /// appearing anywhere else in markup, such as inside a Title, would be replaced too.
        /// </summary>
        internal static XamlFile load(string xaml) => new XamlFile(xaml.Replace("NAMESPACES", Namespaces));

        /// <summary>
        /// A dialog window on its view model; its okButton and cancelButton close it.
        /// </summary>
        internal static Window dialog(string xaml, object viewModel)
        {
            var ed = load(xaml);
            var window = (Window)ed.Root;
            // Set on the root window, so every binding in the markup resolves against viewModel
            // unless an element sets its own DataContext.
            window.DataContext = viewModel;
            // Type pattern: if there is no element named okButton, or it is not a Button, nothing
            // is attached. RegisterLicenseView's registerButton, for example, is wired by that
            // view itself. Each click builds a new ConfirmDialogHandler over this window and
            // passes it the click's RoutedEventArgs.
            if (ed.GetChild("okButton") is Button ok) ok.Click += (s, e) => new HttpHeadersEditorView.ConfirmDialogHandler(window).Invoke(e);
            // Same rule for cancelButton with CancelDialogHandler. PrettyBoxView's markup has no
            // cancelButton, so only its OK button is hooked.
            if (ed.GetChild("cancelButton") is Button cancel) cancel.Click += (s, e) => new HttpHeadersEditorView.CancelDialogHandler(window).Invoke(e);
            return window;
        }

        internal static bool? show(Window dialog)
        {
            // Owner lets WindowStartupLocation=CenterOwner centre the dialog on the main window.
            // ShowDialog then blocks until the dialog closes and returns its result.
            dialog.Owner = Application.Current.MainWindow;
            return dialog.ShowDialog();
        }

        internal static void saveFile(string filter, Action<string> save)
        {
            var pick = new SaveFileDialog { Filter = filter };
            // save is called only when ShowDialog returns true; a cancelled picker calls nothing.
            // Filter takes FileDialog pattern text such as Text|*.txt.
            if (pick.ShowDialog() == true) save(pick.FileName);
        }

        internal static void openFile(string filter, Action<string> open)
        {
            var pick = new OpenFileDialog { Filter = filter };
            // Same rule as saveFile: open receives only a confirmed file name.
            if (pick.ShowDialog() == true) open(pick.FileName);
        }

        /// <summary>
        /// IsDefault makes Enter click OK and IsCancel makes Escape click Cancel. AddUrlView edits
        /// this text with Replace on the exact okButton attribute, so rewording that attribute
        /// silently drops its OkCommand binding.
        /// </summary>
        internal const string OkCancel = @"<StackPanel DockPanel.Dock=""Bottom"" Orientation=""Horizontal"" HorizontalAlignment=""Right"" Margin=""4"">
  <Button x:Name=""okButton"" Content=""OK"" Width=""80"" Margin=""4"" IsDefault=""True"" />
  <Button x:Name=""cancelButton"" Content=""Cancel"" Width=""80"" Margin=""4"" IsCancel=""True"" />
</StackPanel>";

        /// <summary>
        /// Meant to follow OkCancel in a DockPanel: docked to the bottom after it, it sits just
        /// above the button row. It is disabled while CanRestartConnection is false.
        /// </summary>
        internal const string Restart = @"<CheckBox DockPanel.Dock=""Bottom"" Margin=""8"" Content=""Restart connection"" IsChecked=""{Binding RestartConnection}"" IsEnabled=""{Binding CanRestartConnection}"" />";

        /// <summary>
        /// A property-element fragment, so it is only valid spliced directly inside a TreeView
        /// element. The TwoWay bindings keep IsExpanded and IsSelected in step between each item
        /// container and its view model in both directions. Children supplies each node's next
        /// level.
        /// </summary>
        internal const string TreeTemplate = @"<TreeView.ItemContainerStyle>
    <Style TargetType=""TreeViewItem"">
      <Setter Property=""IsExpanded"" Value=""{Binding IsExpanded, Mode=TwoWay}"" />
      <Setter Property=""IsSelected"" Value=""{Binding IsSelected, Mode=TwoWay}"" />
    </Style>
  </TreeView.ItemContainerStyle>
  <TreeView.ItemTemplate>
    <HierarchicalDataTemplate ItemsSource=""{Binding Children}"">
      <TextBlock Text=""{Binding DisplayName}"" />
    </HierarchicalDataTemplate>
  </TreeView.ItemTemplate>";
    }

    public static class ProjectExplorerView
    {
        /// <summary>
        /// The tree of connections, hubs and methods; double click or Open opens a tab.
        /// </summary>
        public static UserControl create()
        {
            var vm = new ProjectExplorerViewModel();
            var ed = Dialogs.load(@"<UserControl NAMESPACES>
  <TreeView x:Name=""tree"" ItemsSource=""{Binding Tree}"">
    <TreeView.ContextMenu>
      <ContextMenu>
        <MenuItem Header=""Open method"" Command=""{Binding OpenMethodCommand}"" />
        <MenuItem Header=""Open hub"" Command=""{Binding OpenHubCommand}"" />
        <MenuItem Header=""Open load test"" Command=""{Binding OpenPerfTestCommand}"" />
      </ContextMenu>
    </TreeView.ContextMenu>
    " + Dialogs.TreeTemplate + @"
  </TreeView>
</UserControl>");
            var tree = (TreeView)ed.GetChild("tree");
            // as yields null when the selection is cleared or is not a TreeItemViewModel, so
            // SelectedItem can become null.
            tree.SelectedItemChanged += (s, e) => vm.SelectedItem = e.NewValue as TreeItemViewModel;
            // A double click anywhere in the tree executes OpenNodeCommand with whatever
            // SelectedItem holds, null included; the first click of a double click normally
            // selects the node through the handler above.
            tree.MouseDoubleClick += (s, e) => vm.OpenNodeCommand.Execute(vm.SelectedItem);
            // DataContext goes on the root after the handlers are attached, so Tree and the
            // context-menu commands bind to vm.
            ed.Root.DataContext = vm;
            return (UserControl)ed.Root;
        }
    }

    public static class EventsExplorerView
    {
        /// <summary>
        /// The client events of each hub of the connections.
        /// </summary>
        public static UserControl create()
        {
            // Kept in a local so the selection handler below and the DataContext share one
            // instance.
            var vm = new EventsExplorerViewModel();
            var ed = Dialogs.load(@"<UserControl NAMESPACES>
  <TreeView x:Name=""tree"" ItemsSource=""{Binding Tree}"">
    " + Dialogs.TreeTemplate + @"
  </TreeView>
</UserControl>");
            ((TreeView)ed.GetChild("tree")).SelectedItemChanged += (s, e) => vm.SelectedItem = e.NewValue as TreeItemViewModel;
            // From here Tree binds to vm.
            ed.Root.DataContext = vm;
            return (UserControl)ed.Root;
        }
    }

    public static class MainWindowView
    {
        /// <summary>
        /// The main window: menu and toolbar of commands, explorers, document tabs, log and console
        /// panes and the status bar. Housekeeping runs first; the licence notices once it is shown.
        /// </summary>
        public static Window create<T>(T projectExplorer, T eventsExplorer)
        {
            // Init.exec runs before the view model and the window are constructed.
            Init.exec();
            // Explorer gets the project explorer object typed as T. Nothing constrains T, so
            // callers must pass objects that survive the casts below: a UserControl whose Content
            // is a TreeView.
            var vm = new MainWindowViewModel { Explorer = projectExplorer };
            var ed = Dialogs.load(@"<Window NAMESPACES Title=""{Binding Title, Mode=OneWay}"" Width=""1200"" Height=""800"">
  <DockPanel>
    <Menu DockPanel.Dock=""Top"">
      <MenuItem Header=""_Connection"">
        <MenuItem Header=""_Discover..."" Command=""{Binding DiscoverComand}"" />
        <MenuItem Header=""_Connect / disconnect"" Command=""{Binding ConnectOrDisconnectComand}"" />
        <MenuItem Header=""Hub proxy _script"" Command=""{Binding OpenJsCommand}"" />
        <MenuItem Header=""_Load test"" Command=""{Binding OpenLoadTestCommand}"" />
      </MenuItem>
      <MenuItem Header=""_Settings"">
        <MenuItem Header=""HTTP _headers..."" Command=""{Binding OpenHeadersCommand}"" />
        <MenuItem Header=""_Cookies..."" Command=""{Binding OpenCookieCommand}"" />
        <MenuItem Header=""C_ertificate..."" Command=""{Binding OpenCertificateCommand}"" />
        <MenuItem Header=""C_redentials..."" Command=""{Binding OpenCredentialsCommand}"" />
        <MenuItem Header=""Web _proxy..."" Command=""{Binding ConfigProxyComand}"" />
      </MenuItem>
      <MenuItem Header=""_Help"">
        <MenuItem Header=""Add _license..."" Command=""{Binding AddLicenseCommand}"" />
        <MenuItem Header=""_About..."" Command=""{Binding OpenAboutComand}"" />
      </MenuItem>
    </Menu>
    <ToolBar DockPanel.Dock=""Top"">
      <Button Content=""Discover"" Command=""{Binding DiscoverComand}"" IsEnabled=""{Binding CanDiscover}"" />
      <Button Command=""{Binding ConnectOrDisconnectComand}""><Image Source=""{Binding ConnectionImage}"" Width=""16"" Height=""16"" /></Button>
      <Label Content=""Trace:"" />
      <ComboBox ItemsSource=""{Binding TraceLevels}"" SelectedItem=""{Binding SelectedTraceLevel}"" Width=""110"" IsEnabled=""{Binding HasActiveConnection, Mode=OneWay}"" />
    </ToolBar>
    <StatusBar DockPanel.Dock=""Bottom""><TextBlock Text=""{Binding StatusBar.Text}"" /></StatusBar>
    <Grid>
      <Grid.ColumnDefinitions><ColumnDefinition Width=""280"" /><ColumnDefinition Width=""4"" /><ColumnDefinition Width=""*"" /></Grid.ColumnDefinitions>
      <Grid.RowDefinitions><RowDefinition Height=""3*"" /><RowDefinition Height=""4"" /><RowDefinition Height=""*"" /></Grid.RowDefinitions>
      <TabControl x:Name=""explorers"" Grid.RowSpan=""3"">
        <TabItem Header=""Project"" x:Name=""projectTab"" />
        <TabItem Header=""Events"" x:Name=""eventsTab"" />
      </TabControl>
      <GridSplitter Grid.Column=""1"" Grid.RowSpan=""3"" HorizontalAlignment=""Stretch"" />
      <TabControl x:Name=""documents"" Grid.Column=""2"" ItemsSource=""{Binding DocumentPane.Children}"" SelectedItem=""{Binding DocumentPane.SelectedContent}"">
        <TabControl.ItemTemplate><DataTemplate><TextBlock Text=""{Binding Title}"" /></DataTemplate></TabControl.ItemTemplate>
        <TabControl.ContentTemplate><DataTemplate><ContentPresenter Content=""{Binding Content}"" /></DataTemplate></TabControl.ContentTemplate>
      </TabControl>
      <GridSplitter Grid.Column=""2"" Grid.Row=""1"" HorizontalAlignment=""Stretch"" />
      <TabControl Grid.Column=""2"" Grid.Row=""2"">
        <TabItem Header=""Log""><avalonEdit:TextEditor IsReadOnly=""True"" Document=""{Binding LogDocument}"" /></TabItem>
        <TabItem Header=""Console""><avalonEdit:TextEditor IsReadOnly=""True"" Document=""{Binding Console}"" /></TabItem>
      </TabControl>
    </Grid>
  </DockPanel>
</Window>");
            ((TabItem)ed.GetChild("projectTab")).Content = projectExplorer;
            ((TabItem)ed.GetChild("eventsTab")).Content = eventsExplorer;
            // The cast matches the Window root of the markup.
            var window = (Window)ed.Root;
            window.DataContext = vm;
            ((TreeView)((UserControl)(object)projectExplorer).Content).SelectedItemChanged += (s, e) => vm.SelectedHubMethodVM = e.NewValue as HubMethodViewModel;
            // With Alt held, or for F10, WPF reports Key.System and puts the real key in
            // SystemKey. For example, Alt+F5 arrives as Key.System with SystemKey F5, and F5 is
            // what gets forwarded.
            window.KeyDown += (s, e) =>
            {
                // The key reaches only the selected document whose content is a FrameworkElement
                // with an ITabContent DataContext; with no selection, or any other content, it is
                // dropped.
                if (vm.DocumentPane.SelectedContent?.Content is FrameworkElement tab && tab.DataContext is ITabContent content)
                    content.GlobalFKeyHandler(e.Key == Key.System ? e.SystemKey : e.Key);
            };
            // Lisensya is deferred to Loaded, so it runs once the window is laid out rather than
            // inside create.
            window.Loaded += (s, e) => vm.Lisensya();
            // The view model is disposed when the window has closed.
            window.Closed += (s, e) => vm.Dispose();
            return window;
        }
    }

    public static class PrettyBoxView
    {
        /// <summary>
        /// A message dialog, coloured by the kind of log entry.
        /// </summary>
        public static bool? show(string title, Log message)
        {
            // Builds and shows at once, returning ShowDialog's result. The single OK button is
            // both IsDefault and IsCancel, so Enter and Escape both click it, and Dialogs.dialog
            // hooks its confirm handler.
            return Dialogs.show(Dialogs.dialog(@"<Window NAMESPACES Title=""{Binding Title}"" Width=""420"" SizeToContent=""Height"" WindowStartupLocation=""CenterOwner"">
  <DockPanel>
    <StackPanel DockPanel.Dock=""Bottom"" Orientation=""Horizontal"" HorizontalAlignment=""Right"" Margin=""4"">
      <Button x:Name=""okButton"" Content=""OK"" Width=""80"" Margin=""4"" IsDefault=""True"" IsCancel=""True"" />
    </StackPanel>
    <TextBlock Margin=""12"" TextWrapping=""Wrap"" Text=""{Binding Message}"" Foreground=""{Binding Color}"" />
  </DockPanel>
</Window>", new PrettyBoxViewModel(title, message)));
        }
    }

    public static class RegisterLicenseView
    {
        /// <summary>
        /// Asks the user to register the licence with the licence service.
        /// </summary>
        public static Window create(IBraviNoLicense lic)
        {
            var vm = new RegisterLicenseViewModel();
            // Of this markup's buttons, only cancelButton (Later) has a name Dialogs.dialog hooks.
            // Register is wired below through FindName, which searches the window's name scope.
            var window = Dialogs.dialog(@"<Window NAMESPACES Title=""Register your license"" Width=""420"" SizeToContent=""Height"" WindowStartupLocation=""CenterOwner"">
  <DockPanel>
    <StackPanel DockPanel.Dock=""Bottom"" Orientation=""Horizontal"" HorizontalAlignment=""Right"" Margin=""4"">
      <Button x:Name=""registerButton"" Content=""Register"" Width=""80"" Margin=""4"" IsDefault=""True"" />
      <Button x:Name=""cancelButton"" Content=""Later"" Width=""80"" Margin=""4"" IsCancel=""True"" />
    </StackPanel>
    <TextBlock Margin=""12"" TextWrapping=""Wrap"" Text=""Your license must be registered with this installation."" />
  </DockPanel>
</Window>", vm);
            ((Button)window.FindName("registerButton")).Click += (s, e) =>
            {
                // registerLicense runs synchronously inside the click, so the dialog does not
                // respond until it returns.
                var ok = vm.registerLicense(lic);
                // The result box is modal and appears before this dialog can close; NewInfo or
                // NewError sets the kind of entry it shows.
                PrettyBoxView.show("Registration", ok ? Log.NewInfo("Your license is registered.") : Log.NewError("The license could not be registered. Please try again later."));
                // Setting DialogResult to true closes a window shown with ShowDialog. After a
                // failure it stays unset, so the dialog remains open for another try or Later.
                if (ok) window.DialogResult = true;
            };
            // Returned unshown; the caller decides how to display it.
            return window;
        }
    }
}
