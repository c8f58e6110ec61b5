/*
 * Builds the editor tabs and settings dialogs from inline XAML strings and binds each to a new
 * view model. Tabs go through Dialogs.load, which swaps the NAMESPACES placeholder for the prefix
 * declarations. Dialogs go through Dialogs.dialog, which also sets the DataContext and hooks the
 * buttons named okButton and cancelButton. The request and proxy-script tabs also fetch their
 * read-only AvalonEdit editor's TextArea by name and subscribe a FoldingReinstaller or
 * FoldingInstaller to an event built over the root control, before setting the DataContext. Shared
 * fragments such as the OK/Cancel row and the restart checkbox are spliced in by string
 * concatenation.
 */
using System.Windows;
using System.Windows.Controls;
using ICSharpCode.AvalonEdit;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core.CompilerServices;

namespace BraviNo.Tresi
{
    /// <summary>
    /// Returns the discovery window without showing it, so the caller must show it. Dialogs.show
    /// does that and makes the main window its owner, which WindowStartupLocation=CenterOwner
    /// relies on.
    /// </summary>
    public static class AddUrlView
    {
        /// <summary>
        /// The discovery dialog.
        /// </summary>
        public static Window create()
        {
            // The OK button gets OkCommand by text substitution on the shared OkCancel fragment.
            // Replace must find the exact text x:Name="okButton"; if that fragment is reworded,
            // the call changes nothing and OK quietly loses its command. Clicking OK then both
            // runs OkCommand and reaches the Click handler that Dialogs.dialog attaches. The
            // header panel and the hub grid collapse only when their flags are exactly False, so a
            // null value leaves them visible. Height is bound TwoWay, so the view model can set
            // the window height.
            return Dialogs.dialog(@"<Window NAMESPACES Title=""Discover a SignalR server"" Width=""640"" Height=""{Binding Height, Mode=TwoWay}"" WindowStartupLocation=""CenterOwner"">
  <DockPanel Margin=""6"">
    " + Dialogs.OkCancel.Replace(@"x:Name=""okButton""", @"x:Name=""okButton"" Command=""{Binding OkCommand}""") + @"
    <DockPanel DockPanel.Dock=""Top"">
      <Label Content=""URL:"" />
      <Button DockPanel.Dock=""Right"" Content=""Go"" Width=""60"" Margin=""4,0"" Command=""{Binding GoCommand}"" />
      <Button DockPanel.Dock=""Right"" Content=""Headers"" Width=""60"" Command=""{Binding ShowReqPanelCommand}"" />
      <ComboBox IsEditable=""True"" ItemsSource=""{Binding StoredUris}"" Text=""{Binding Name, UpdateSourceTrigger=PropertyChanged}"" SelectedItem=""{Binding SelectedUri}"" />
    </DockPanel>
    <CheckBox DockPanel.Dock=""Top"" Margin=""4"" Content=""Open connection immediately"" IsChecked=""{Binding OpenConnectionImmediately}"" />
    <DockPanel DockPanel.Dock=""Top"" Height=""120"">
      <DockPanel.Style><Style TargetType=""DockPanel""><Style.Triggers><DataTrigger Binding=""{Binding CanShowRequestHeaderGrid}"" Value=""False""><Setter Property=""Visibility"" Value=""Collapsed"" /></DataTrigger></Style.Triggers></Style></DockPanel.Style>
      <Button DockPanel.Dock=""Right"" Content=""New header"" VerticalAlignment=""Top"" Margin=""4"" Command=""{Binding NewKeyPairCommand}"" />
      <DataGrid ItemsSource=""{Binding ConnectionRequestHeaders}"" AutoGenerateColumns=""False"" CanUserAddRows=""False"">
        <DataGrid.Columns>
          <DataGridTextColumn Header=""Header"" Binding=""{Binding Key}"" Width=""*"" />
          <DataGridTextColumn Header=""Value"" Binding=""{Binding Value}"" Width=""2*"" />
        </DataGrid.Columns>
      </DataGrid>
    </DockPanel>
    <Grid>
      <Grid.Style><Style TargetType=""Grid""><Style.Triggers><DataTrigger Binding=""{Binding CanShowSubSelectionGrid}"" Value=""False""><Setter Property=""Visibility"" Value=""Collapsed"" /></DataTrigger></Style.Triggers></Style></Grid.Style>
      <Grid.ColumnDefinitions><ColumnDefinition /><ColumnDefinition /></Grid.ColumnDefinitions>
      <GroupBox Header=""Hubs"">
        <ListBox ItemsSource=""{Binding HubSelection}"" SelectedItem=""{Binding CurrentSelectedHub}"">
          <ListBox.ItemTemplate><DataTemplate><CheckBox IsChecked=""{Binding IsSelected}"" Content=""{Binding Name}"" /></DataTemplate></ListBox.ItemTemplate>
        </ListBox>
      </GroupBox>
      <GroupBox Header=""Client methods of the selected hub"" Grid.Column=""1"">
        <DockPanel>
          <DockPanel DockPanel.Dock=""Top"">
            <Button DockPanel.Dock=""Right"" Content=""Add"" Margin=""4,0"" Command=""{Binding AddClientMethodCommand}"" />
            <TextBox DockPanel.Dock=""Right"" Width=""40"" ToolTip=""Argument count"" Text=""{Binding CurrentClientMethodArgCount, UpdateSourceTrigger=PropertyChanged}"" />
            <TextBox ToolTip=""Client method"" Text=""{Binding CurrentClientMethod, UpdateSourceTrigger=PropertyChanged}"" />
          </DockPanel>
          <ListBox ItemsSource=""{Binding ClientMethods}"" DisplayMemberPath=""Name"" />
        </DockPanel>
      </GroupBox>
    </Grid>
  </DockPanel>
</Window>", new AddUrlViewModel());
        }
    }

    public static partial class RequestEditorView
    {
        /// <summary>
        /// The request editor tab of one hub method.
        /// </summary>
        public static UserControl create(string url, HubInfo hubInfo, FunctionInfo funcInfo)
        {
            // The view model is made before the markup because the same instance feeds both the
            // folding callback and the DataContext below.
            var vm = new RequestEditorViewModel(url, hubInfo, funcInfo);
            // Each Script box uses UpdateSourceTrigger=PropertyChanged, so its parameter sees
            // every keystroke even while the box keeps focus. The no-arguments note goes through
            // BooleanToVisibilityConverter: true gives Visible, false gives Collapsed. The
            // response editor is read-only and its Document is bound OneWay, so the document
            // always comes from the view model.
            var ed = Dialogs.load(@"<UserControl NAMESPACES>
  <UserControl.Resources><BooleanToVisibilityConverter x:Key=""boolToVis"" /></UserControl.Resources>
  <DockPanel>
    <ToolBar DockPanel.Dock=""Top"">
      <Button Content=""Run (F5)"" Command=""{Binding RunCommand}"" />
      <Button Content=""Open"" Command=""{Binding OpenRequestCommand}"" />
      <Button Content=""Save"" Command=""{Binding SaveRequestCommand}"" />
      <Ellipse Width=""12"" Height=""12"" Margin=""8,0"" Fill=""{Binding StatusColor}"" />
      <TextBlock VerticalAlignment=""Center"" Text=""{Binding ResponseElapsed}"" />
    </ToolBar>
    <Grid>
      <Grid.ColumnDefinitions><ColumnDefinition /><ColumnDefinition Width=""4"" /><ColumnDefinition /></Grid.ColumnDefinitions>
      <DockPanel>
        <Label DockPanel.Dock=""Top"" Content=""REQUEST: one script per argument"" FontWeight=""SemiBold"" />
        <TextBlock DockPanel.Dock=""Top"" Margin=""4"" Text=""This method takes no arguments."" Visibility=""{Binding MethodHasNoArguments, Converter={StaticResource boolToVis}}"" />
        <ItemsControl ItemsSource=""{Binding Parameters}"">
          <ItemsControl.ItemTemplate><DataTemplate>
            <DockPanel Margin=""4""><Label DockPanel.Dock=""Top"" Content=""{Binding Name}"" />
              <TextBox AcceptsReturn=""True"" MinHeight=""40"" FontFamily=""Consolas"" Text=""{Binding Script, UpdateSourceTrigger=PropertyChanged}"" /></DockPanel>
          </DataTemplate></ItemsControl.ItemTemplate>
        </ItemsControl>
      </DockPanel>
      <GridSplitter Grid.Column=""1"" HorizontalAlignment=""Stretch"" />
      <DockPanel Grid.Column=""2"">
        <Label DockPanel.Dock=""Top"" Content=""RESPONSE"" FontWeight=""SemiBold"" />
        <avalonEdit:TextEditor x:Name=""response"" FontFamily=""Consolas"" IsReadOnly=""True"" Document=""{Binding ResponseDocument, Mode=OneWay}"" />
      </DockPanel>
    </Grid>
  </DockPanel>
</UserControl>");
            // The cast matches the markup's UserControl root; any other root element would throw
            // InvalidCastException here.
            var root = (UserControl)ed.Root;
            // GetChild finds the editor by its x:Name, so this string must stay equal to the name
            // in the markup. Its TextArea is handed to the folding callback below.
            var area = ((TextEditor)ed.GetChild("response")).TextArea;
            // RuntimeHelpers.CreateEvent assembles an F# event from three objects over root: one
            // that adds a RoutedEventHandler, one that removes it, and a factory that turns an F#
            // callback into that delegate type. AddToObservable then subscribes the
            // FoldingReinstaller, built from vm and the response TextArea. It is called with the
            // RoutedEventArgs each time the wrapped event fires, not once at creation.
            CommonExtensions.AddToObservable(RuntimeHelpers.CreateEvent<RoutedEventHandler, RoutedEventArgs>(
                new LoadedAttacher(root), new LoadedDetacher(root), new RoutedEventHandlerFactory()), new FoldingReinstaller(vm, area));
            // DataContext is set last, after the subscription; from here bindings such as
            // ResponseDocument, Parameters and StatusColor resolve against vm.
            root.DataContext = vm;
            // The control comes back without a parent; the caller places it in its tab.
            return root;
        }
    }

    public static partial class JsEditorView
    {
        /// <summary>
        /// The hub proxy script tab of a connection.
        /// </summary>
        public static UserControl create(ConnectionInfo conInfo)
        {
            // One view model per call, shared by the folding callback and the DataContext, as in
            // the request editor.
            var vm = new JsEditorViewModel(conInfo);
            // ExportJsCommand is the only command. The editor is read-only, so the script shown
            // comes entirely from the view model's JsDocument.
            var ed = Dialogs.load(@"<UserControl NAMESPACES>
  <DockPanel>
    <ToolBar DockPanel.Dock=""Top""><Button Content=""Export..."" Command=""{Binding ExportJsCommand}"" /></ToolBar>
    <avalonEdit:TextEditor x:Name=""script"" FontFamily=""Consolas"" IsReadOnly=""True"" Document=""{Binding JsDocument}"" />
  </DockPanel>
</UserControl>");
            var root = (UserControl)ed.Root;
            // The name here is script, matching this markup's x:Name; looking up response, as the
            // request editor does, would find nothing and the TextArea access would fail.
            var area = ((TextEditor)ed.GetChild("script")).TextArea;
            // Same wiring as the request editor, but with its own adder, remover and
            // handler-factory types and a FoldingInstaller over the script TextArea. The callback
            // runs on each firing of the wrapped event.
            CommonExtensions.AddToObservable(RuntimeHelpers.CreateEvent<RoutedEventHandler, RoutedEventArgs>(
                new LoadedHandlerAdder(root), new LoadedHandlerRemover(root), new RoutedHandlerFactory()), new FoldingInstaller(vm, area));
            // Set after the subscription, as in RequestEditorView, so JsDocument binds to vm.
            root.DataContext = vm;
            return root;
        }
    }

    /// <summary>
    /// Unlike the two editor tabs, this one looks up no named element and subscribes to no event;
    /// it only loads the markup and sets a new view model.
    /// </summary>
    public static class PerfEditorView
    {
        /// <summary>
        /// The load test tab of one hub method.
        /// </summary>
        public static UserControl create(string url, HubInfo hubInfo, FunctionInfo funcInfo)
        {
            // Run, Stop and View errors each bind a Command and also a OneWay IsEnabled, to
            // CanStartTest, CanStopTest and CanViewErrors. The licence note collapses only when
            // HasCorrectOperationMode is exactly True. The setup boxes and Script boxes keep the
            // TextBox default trigger, so an edit reaches PerfSetup or the parameter only when the
            // box loses focus, unlike the request editor's per-keystroke update. The 2×2
            // UniformGrid fills row by row: PerfCounterPlotModel and SizePlotModel on top,
            // AveLifeTimePlotModel and AveQueueTimePlotModel below.
            var ed = Dialogs.load(@"<UserControl NAMESPACES>
  <DockPanel>
    <ToolBar DockPanel.Dock=""Top"">
      <Button Content=""Run (F5)"" Command=""{Binding RunPerfCommand}"" IsEnabled=""{Binding CanStartTest, Mode=OneWay}"" />
      <Button Content=""Stop"" Command=""{Binding StopPerfCommand}"" IsEnabled=""{Binding CanStopTest, Mode=OneWay}"" />
      <Button Content=""View errors"" Command=""{Binding ViewErrorFileCommand}"" IsEnabled=""{Binding CanViewErrors, Mode=OneWay}"" />
      <Ellipse Width=""12"" Height=""12"" Margin=""8,0"" Fill=""{Binding StatusColor}"" />
      <TextBlock VerticalAlignment=""Center"" Text=""Load testing needs a licensed edition."">
        <TextBlock.Style><Style TargetType=""TextBlock""><Style.Triggers><DataTrigger Binding=""{Binding HasCorrectOperationMode}"" Value=""True""><Setter Property=""Visibility"" Value=""Collapsed"" /></DataTrigger></Style.Triggers></Style></TextBlock.Style>
      </TextBlock>
    </ToolBar>
    <Grid>
      <Grid.ColumnDefinitions><ColumnDefinition Width=""320"" /><ColumnDefinition /></Grid.ColumnDefinitions>
      <StackPanel Margin=""4"">
        <RadioButton Content=""Constant load"" IsChecked=""{Binding IsConstantLoadChecked}"" />
        <RadioButton Content=""Incrementing load"" IsChecked=""{Binding IsIncrementingLoadChecked}"" />
        <RadioButton Content=""Burst load"" IsChecked=""{Binding IsBurstLoadChecked}"" />
        <Label Content=""Agents"" /><TextBox Text=""{Binding PerfSetup.AgentCount}"" />
        <Label Content=""Agent creation interval (ms)"" /><TextBox Text=""{Binding PerfSetup.AgentCreationIntervalInMsec}"" />
        <Label Content=""Invoke interval (ms)"" /><TextBox Text=""{Binding PerfSetup.InvokeIntervalMsec}"" />
        <Label Content=""Test duration (s)"" /><TextBox Text=""{Binding PerfSetup.TestDurationInSec}"" />
        <Label Content=""Burst duration (s)"" /><TextBox Text=""{Binding PerfSetup.BurstDurationInSec}"" />
        <Label Content=""Burst interval (ms)"" /><TextBox Text=""{Binding PerfSetup.BurstIntervalInMsec}"" />
        <ItemsControl ItemsSource=""{Binding Parameters}"">
          <ItemsControl.ItemTemplate><DataTemplate>
            <DockPanel><Label DockPanel.Dock=""Top"" Content=""{Binding Name}"" /><TextBox AcceptsReturn=""True"" FontFamily=""Consolas"" Text=""{Binding Script}"" /></DockPanel>
          </DataTemplate></ItemsControl.ItemTemplate>
        </ItemsControl>
      </StackPanel>
      <DockPanel Grid.Column=""1"">
        <DataGrid DockPanel.Dock=""Top"" ItemsSource=""{Binding SummaryStat}"" AutoGenerateColumns=""False"" IsReadOnly=""True"">
          <DataGrid.Columns>
            <DataGridTextColumn Header=""Agents"" Binding=""{Binding AgentCount}"" />
            <DataGridTextColumn Header=""Responses"" Binding=""{Binding TotalResp}"" />
            <DataGridTextColumn Header=""Errors"" Binding=""{Binding TotalErrors}"" />
            <DataGridTextColumn Header=""Min (ms)"" Binding=""{Binding MinResp}"" />
            <DataGridTextColumn Header=""Max (ms)"" Binding=""{Binding MaxResp}"" />
            <DataGridTextColumn Header=""Average (ms)"" Binding=""{Binding AveResp}"" />
            <DataGridTextColumn Header=""Rate/s"" Binding=""{Binding RatePerSec}"" />
            <DataGridTextColumn Header=""Sent"" Binding=""{Binding TotalKBytesSent}"" />
            <DataGridTextColumn Header=""Received"" Binding=""{Binding TotalBytesReceived}"" />
            <DataGridTextColumn Header=""Duration"" Binding=""{Binding TestDuration}"" />
          </DataGrid.Columns>
        </DataGrid>
        <UniformGrid Rows=""2"" Columns=""2"">
          <oxy:PlotView Model=""{Binding RatesPlot.PerfCounterPlotModel}"" />
          <oxy:PlotView Model=""{Binding RatesPlot.SizePlotModel}"" />
          <oxy:PlotView Model=""{Binding AvePlot.AveLifeTimePlotModel}"" />
          <oxy:PlotView Model=""{Binding AvePlot.AveQueueTimePlotModel}"" />
        </UniformGrid>
      </DockPanel>
    </Grid>
  </DockPanel>
</UserControl>");
            // The cast matches the UserControl root of the markup above.
            var root = (UserControl)ed.Root;
            // The view model is created inline and not kept in a local, since nothing else here
            // needs it.
            root.DataContext = new PerfEditorViewModel(url, hubInfo, funcInfo);
            return root;
        }
    }

    /// <summary>
    /// Unlike the other dialogs, create starts background work before the window exists.
    /// </summary>
    public static class AboutView
    {
        /// <summary>
        /// The About dialog; opening it checks for an update in the background.
        /// </summary>
        public static Window create()
        {
            // Created first because the checker holds this same instance twice: directly, and
            // inside an FSharpRef cell.
            var vm = new AboutViewModel();
            // curLicence takes the value LicenseBoss.currentLicense has at this moment; the
            // checker keeps that value even if the property later returns another.
            var checker = new Bootstrap.UpdateActions.UpdateStatusChecker { viewModel = vm, viewModelRef = new Microsoft.FSharp.Core.FSharpRef<AboutViewModel>(vm), curLicence = LicenseBoss.currentLicense };
            // Task.Run starts Invoke on a thread-pool thread without waiting, so create returns at
            // once. The check may finish before, while or after the dialog is shown.
            System.Threading.Tasks.Task.Run(new System.Action(checker.Invoke));
            // Close is named okButton, so Dialogs.dialog attaches its confirm handler to it; being
            // IsCancel too, Escape also clicks it. Install update is enabled only while CanUpdate
            // is true.
            return Dialogs.dialog(@"<Window NAMESPACES Title=""About Tresi"" Width=""520"" Height=""420"" WindowStartupLocation=""CenterOwner"">
  <DockPanel Margin=""8"">
    <StackPanel DockPanel.Dock=""Bottom"" Orientation=""Horizontal"" HorizontalAlignment=""Right"">
      <Button Content=""Install update"" Margin=""4"" Command=""{Binding InstallUpdateCommand}"" IsEnabled=""{Binding CanUpdate, Mode=OneWay}"" />
      <Button Content=""Open install log"" Margin=""4"" Command=""{Binding OpenFileCommand}"" />
      <Button x:Name=""okButton"" Content=""Close"" Width=""80"" Margin=""4"" IsCancel=""True"" />
    </StackPanel>
    <StackPanel DockPanel.Dock=""Top"">
      <TextBlock FontSize=""18"" Text=""{Binding Version, StringFormat=Tresi {0}}"" />
      <TextBlock Text=""{Binding Edition}"" />
      <TextBlock Text=""{Binding Email}"" />
      <TextBlock Text=""{Binding ExpiryDate, StringFormat=Expires: {0}}"" />
      <TextBlock Text=""{Binding Copyright}"" />
    </StackPanel>
    <ListBox ItemsSource=""{Binding Logs}"" Margin=""0,8"" />
  </DockPanel>
</Window>", vm);
        }
    }

    public static partial class HttpHeadersEditorView
    {
        public static Window create()
        {
            // OkCancel comes before Restart and both dock to the bottom. DockPanel stacks
            // bottom-docked children from the edge inward in order, so the OK/Cancel row sits
            // lowest and the restart checkbox just above it. CanUserAddRows is False, so rows
            // appear only through NewHeaderCommand, and each row's nested HttpHeadersDTO.Name and
            // Value are edited in the grid.
            return Dialogs.dialog(@"<Window NAMESPACES Title=""HTTP headers"" Width=""520"" Height=""400"" WindowStartupLocation=""CenterOwner"">
  <DockPanel Margin=""6"">
    " + Dialogs.OkCancel + Dialogs.Restart + @"
    <StackPanel DockPanel.Dock=""Top"" Orientation=""Horizontal"">
      <Button Content=""New"" Margin=""2"" Command=""{Binding NewHeaderCommand}"" />
      <Button Content=""Delete selected"" Margin=""2"" Command=""{Binding DeleteSelectedCommand}"" />
      <Button Content=""Save all"" Margin=""2"" Command=""{Binding SaveAllCommand}"" />
    </StackPanel>
    <DataGrid ItemsSource=""{Binding Headers}"" SelectedItem=""{Binding SelectedHttpHeader}"" AutoGenerateColumns=""False"" CanUserAddRows=""False"">
      <DataGrid.Columns>
        <DataGridTextColumn Header=""Header"" Binding=""{Binding HttpHeadersDTO.Name}"" Width=""*"" />
        <DataGridTextColumn Header=""Value"" Binding=""{Binding HttpHeadersDTO.Value}"" Width=""2*"" />
      </DataGrid.Columns>
    </DataGrid>
  </DockPanel>
</Window>", new HttpHeadersEditorViewModel());
        }
    }

    public static class CookieEditorView
    {
        public static Window create()
        {
            // Name and Value push to the view model on every keystroke, Domain and Path only on
            // losing focus. The grid is read-only, so a cookie is entered in these boxes and added
            // with NewCookieCommand. Only OkCancel is spliced in, so this dialog has no restart
            // checkbox.
            return Dialogs.dialog(@"<Window NAMESPACES Title=""Cookies"" Width=""620"" Height=""440"" WindowStartupLocation=""CenterOwner"">
  <DockPanel Margin=""6"">
    " + Dialogs.OkCancel + @"
    <UniformGrid DockPanel.Dock=""Top"" Columns=""5"">
      <TextBox ToolTip=""Name"" Text=""{Binding Name, UpdateSourceTrigger=PropertyChanged}"" />
      <TextBox ToolTip=""Value"" Text=""{Binding Value, UpdateSourceTrigger=PropertyChanged}"" />
      <TextBox ToolTip=""Domain"" Text=""{Binding Domain}"" />
      <TextBox ToolTip=""Path"" Text=""{Binding Path}"" />
      <Button Content=""New"" Command=""{Binding NewCookieCommand}"" />
    </UniformGrid>
    <StackPanel DockPanel.Dock=""Top"" Orientation=""Horizontal"">
      <Button Content=""Delete selected"" Margin=""2"" Command=""{Binding DeleteSelectedCommand}"" />
      <Button Content=""Save all"" Margin=""2"" Command=""{Binding SaveAllCommand}"" />
    </StackPanel>
    <DataGrid ItemsSource=""{Binding Cookies}"" SelectedItem=""{Binding SelectedCookie}"" AutoGenerateColumns=""False"" CanUserAddRows=""False"" IsReadOnly=""True"">
      <DataGrid.Columns>
        <DataGridTextColumn Header=""Name"" Binding=""{Binding CookieDTO.Name}"" />
        <DataGridTextColumn Header=""Value"" Binding=""{Binding CookieDTO.Value}"" Width=""*"" />
        <DataGridTextColumn Header=""Domain"" Binding=""{Binding CookieDTO.Domain}"" />
        <DataGridTextColumn Header=""Path"" Binding=""{Binding CookieDTO.Path}"" />
      </DataGrid.Columns>
    </DataGrid>
  </DockPanel>
</Window>", new CookieEditorViewModel());
        }
    }

    public static class CertificateEditorView
    {
        public static Window create()
        {
            // The group header template applies only when the Certs view carries grouping; without
            // it the rows show ungrouped. SelectionMessage is docked bottom after OK/Cancel and
            // the restart checkbox, so it appears above both.
            return Dialogs.dialog(@"<Window NAMESPACES Title=""Client certificate"" Width=""640"" Height=""440"" WindowStartupLocation=""CenterOwner"">
  <DockPanel Margin=""6"">
    " + Dialogs.OkCancel + Dialogs.Restart + @"
    <TextBlock DockPanel.Dock=""Bottom"" Margin=""4"" Text=""{Binding SelectionMessage}"" />
    <DataGrid ItemsSource=""{Binding Certs}"" SelectedItem=""{Binding SelectedCert}"" AutoGenerateColumns=""False"" IsReadOnly=""True"">
      <DataGrid.GroupStyle><GroupStyle><GroupStyle.HeaderTemplate><DataTemplate><TextBlock FontWeight=""Bold"" Text=""{Binding Name}"" /></DataTemplate></GroupStyle.HeaderTemplate></GroupStyle></DataGrid.GroupStyle>
      <DataGrid.Columns>
        <DataGridTextColumn Header=""Issued to"" Binding=""{Binding IssuedTo}"" Width=""*"" />
        <DataGridTextColumn Header=""Issued by"" Binding=""{Binding IssuedBy}"" Width=""*"" />
        <DataGridTextColumn Header=""Expires"" Binding=""{Binding Expires}"" />
      </DataGrid.Columns>
    </DataGrid>
  </DockPanel>
</Window>", new CertificateEditorViewModel());
        }
    }

    public static class AuthEditorView
    {
        public static Window create()
        {
            // The two radio buttons share a parent, so WPF makes them exclusive. They are disabled
            // while CanSendCredentials is false, but the user, password and domain boxes stay
            // editable either way. Domain binds to the view model's own Domain property, not to
            // UserDTO.
            return Dialogs.dialog(@"<Window NAMESPACES Title=""Credentials"" Width=""420"" SizeToContent=""Height"" WindowStartupLocation=""CenterOwner"">
  <DockPanel Margin=""6"">
    " + Dialogs.OkCancel + Dialogs.Restart + @"
    <StackPanel>
      <CheckBox Content=""Send credentials"" IsChecked=""{Binding CanSendCredentials}"" />
      <RadioButton Content=""Windows account"" IsChecked=""{Binding IsUsingDefaultWindowsAccount}"" IsEnabled=""{Binding CanSendCredentials}"" />
      <RadioButton Content=""This user"" IsChecked=""{Binding IsUsingWindowsAccount}"" IsEnabled=""{Binding CanSendCredentials}"" />
      <Label Content=""User"" /><TextBox Text=""{Binding UserDTO.UserName}"" />
      <Label Content=""Password"" /><TextBox Text=""{Binding UserDTO.Password}"" />
      <Label Content=""Domain"" /><TextBox Text=""{Binding Domain}"" />
    </StackPanel>
  </DockPanel>
</Window>", new AuthEditorViewModel());
        }
    }

    public static class WebProxyEditorView
    {
        public static Window create()
        {
            // Every field stays editable whatever CanUseProxy holds, and each updates the view
            // model only on losing focus. Here Domain binds through UserDTO, unlike the
            // credentials dialog.
            return Dialogs.dialog(@"<Window NAMESPACES Title=""Web proxy"" Width=""420"" SizeToContent=""Height"" WindowStartupLocation=""CenterOwner"">
  <DockPanel Margin=""6"">
    " + Dialogs.OkCancel + Dialogs.Restart + @"
    <StackPanel>
      <CheckBox Content=""Use a web proxy"" IsChecked=""{Binding CanUseProxy}"" />
      <Label Content=""Proxy URL"" /><TextBox Text=""{Binding ProxyUrl}"" />
      <Label Content=""User"" /><TextBox Text=""{Binding UserDTO.UserName}"" />
      <Label Content=""Password"" /><TextBox Text=""{Binding UserDTO.Password}"" />
      <Label Content=""Domain"" /><TextBox Text=""{Binding UserDTO.Domain}"" />
    </StackPanel>
  </DockPanel>
</Window>", new WebProxyEditorViewModel());
        }
    }
}
