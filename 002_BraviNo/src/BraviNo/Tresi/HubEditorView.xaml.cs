/*
 * Builds a hub editor control: it parses an inline XAML layout with three selection trees for
 * methods, events and state, placed above a request/response area and a tabbed data and timeline
 * view. It then wires selection events from the three trees and the argument list to sink objects,
 * and binds the whole control to a HubEditorViewModel. For each control, a subscriber, an
 * unsubscriber and a handler factory go to RuntimeHelpers.CreateEvent, which turns the control's
 * .NET event into an F# observable, and AddToObservable attaches the matching sink as its
 * callback. When a control fires, control passes from the WPF event to an adapter's Invoke, then
 * through the curried callback CreateEvent supplied, then to the sink. FindFunction is a separate
 * lookup of a FunctionInfo by exact name in a HubInfo.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Core.CompilerServices;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Reflection;
using System.Diagnostics;
using OxyPlot;
using OxyPlot.Series;
using FSharpx.Collections;
using FSharpx.TypeProviders.XamlProvider;
using FSharpx;

namespace BraviNo.Tresi
{
    public static partial class HubEditorView
    {
        /// <summary>
        /// Returns null when hubInfo.data is empty. Otherwise ArrayModule.Find walks the array in
        /// order and returns the first FunctionInfo whose name matches. If none matches it throws
        /// KeyNotFoundException, so a non-empty hub without that name does not yield null. Example:
        /// with data holding functions named "a" and "b", a lookup of "b" returns the second
        /// element, while "B" throws because the comparison is ordinal and case-sensitive.
        /// </summary>
        internal static FunctionInfo FindFunction(HubInfo hubInfo, string name) =>
            hubInfo.data.Length == 0 ? null : ArrayModule.Find(new NameMatcher(name), hubInfo.data);
        /// <summary>
        /// Returns the root UserControl ready to be hosted. Each call builds a fresh view model, a
        /// fresh parsed element tree and fresh subscriptions, so two editors share nothing but the
        /// url and hubInfo values passed in.
        /// </summary>
        public static System.Windows.Controls.UserControl create(string url, HubInfo hubInfo)
        {
            // The view model is created first because MethodTreeSink needs it below, and the same
            // instance later becomes the root's DataContext.
            var viewModel = new HubEditorViewModel(url, hubInfo);
            var ed = new XamlFile(@"<UserControl
             xmlns=""http://schemas.microsoft.com/winfx/2006/xaml/presentation""
             xmlns:x=""http://schemas.microsoft.com/winfx/2006/xaml""
             xmlns:mc=""http://schemas.openxmlformats.org/markup-compatibility/2006""
             xmlns:d=""http://schemas.microsoft.com/expression/blend/2008""
             xmlns:avalonEdit=""http://icsharpcode.net/sharpdevelop/avalonedit""
             xmlns:local2=""clr-namespace:BraviNo.Tresi;assembly=Tresi""
             xmlns:avalonDock=""clr-namespace:Xceed.Wpf.AvalonDock;assembly=Xceed.Wpf.AvalonDock""
             xmlns:i=""clr-namespace:System.Windows.Interactivity;assembly=System.Windows.Interactivity""
             xmlns:avalonLayout=""clr-namespace:Xceed.Wpf.AvalonDock.Layout;assembly=Xceed.Wpf.AvalonDock""
             xmlns:avalonTheme=""clr-namespace:Xceed.Wpf.AvalonDock.Themes;assembly=Xceed.Wpf.AvalonDock.Themes.Metro""
             xmlns:Dialog=""clr-namespace:MahApps.Metro.Controls.Dialogs;assembly=MahApps.Metro""
             xmlns:Controls=""clr-namespace:MahApps.Metro.Controls;assembly=MahApps.Metro""
             xmlns:oxy=""clr-namespace:OxyPlot.Wpf;assembly=OxyPlot.Wpf""
             xmlns:sys=""clr-namespace:System;assembly=mscorlib""
             UseLayoutRounding=""False""
             SnapsToDevicePixels=""True""
             mc:Ignorable=""d""
             x:Name=""hubEdit""
             d:DesignHeight=""500"" d:DesignWidth=""500"">
    <i:Interaction.Triggers>
        <i:EventTrigger EventName=""Closed"">
            <i:InvokeCommandAction Command=""{Binding ClosedCommand}"" />
        </i:EventTrigger>
    </i:Interaction.Triggers>
    <UserControl.Resources>
        <ResourceDictionary>
            <ResourceDictionary.MergedDictionaries>
                <ResourceDictionary Source=""pack://application:,,,/MahApps.Metro;component/Styles/Controls.xaml"" />
                <ResourceDictionary Source=""pack://application:,,,/MahApps.Metro;component/Styles/Fonts.xaml"" />
                <ResourceDictionary Source=""pack://application:,,,/MahApps.Metro;component/Styles/Colors.xaml"" />
                <ResourceDictionary Source=""pack://application:,,,/MahApps.Metro;component/Styles/Accents/Blue.xaml"" />
                <ResourceDictionary Source=""pack://application:,,,/MahApps.Metro;component/Styles/Clean/CleanWindow.xaml"" />
                <ResourceDictionary Source=""pack://application:,,,/MahApps.Metro;component/Styles/Accents/BaseLight.xaml"" />
            </ResourceDictionary.MergedDictionaries>
        </ResourceDictionary>
    </UserControl.Resources>
    <Grid>
        <Grid.Resources>
            <Style TargetType=""Label"">
                <Setter Property=""FontSize"" Value=""10.5pt"" />
            </Style>
        </Grid.Resources>
        <Grid.RowDefinitions>
            <RowDefinition Height=""3*"" />
            <RowDefinition Height=""Auto"" />
            <RowDefinition Height=""2.5*"" />
        </Grid.RowDefinitions>
        <Grid Grid.Row=""0"" Background=""White"">
            <Grid.ColumnDefinitions>
                <ColumnDefinition />
                <ColumnDefinition Width=""4""/>
                <ColumnDefinition />
                <ColumnDefinition Width=""4""/>
                <ColumnDefinition />
            </Grid.ColumnDefinitions>
            <GroupBox Header=""Methods"" Grid.Column=""0"" 
                      Controls:ControlsHelper.HeaderFontWeight=""SemiBold""
                      Controls:ControlsHelper.GroupBoxHeaderForeground=""Black"">
                <Border x:Name=""projBorder3"">

                    <TreeView x:Name=""MethodTreeView""  Grid.Row=""1""  BorderThickness=""1"" ItemsSource=""{Binding MethodsTree}"">
                        <TreeView.ItemContainerStyle>
                            <Style TargetType=""{x:Type TreeViewItem}"">
                                <Setter Property=""IsExpanded"" Value=""{Binding IsExpanded, Mode=TwoWay}"" />
                                <Setter Property=""IsSelected"" Value=""{Binding IsSelected, Mode=TwoWay}"" />
                                <Setter Property=""FontWeight"" Value=""Normal"" />
                                <Style.Triggers>
                                    <Trigger Property=""IsSelected"" Value=""True"">
                                        <Setter Property=""FontWeight"" Value=""Bold"" />
                                        <Setter Property=""Background"" Value=""White"" />
                                    </Trigger>
                                </Style.Triggers>
                            </Style>
                        </TreeView.ItemContainerStyle>
                        <TreeView.Resources>
                            <BooleanToVisibilityConverter x:Key=""boolToVis"" />

                            <!-- Context menu -->
                            <ContextMenu x:Key =""HubMethodContext""  StaysOpen=""true"">
                                <MenuItem Header=""Open"" Command=""{Binding OpenMethodCommand}"">
                                </MenuItem>
                            </ContextMenu>

                            <!-- Data Templates -->
                            <HierarchicalDataTemplate DataType=""{x:Type local2:HubMethodViewModel}""  ItemsSource=""{Binding Children}"">
                                <StackPanel Orientation=""Horizontal"">
                                    <Image  Source=""{Binding Image}"" Margin=""2"" />
                                    <TextBlock Text=""{Binding Name}""  Visibility=""{Binding TextBlockVisibility}"" />
                                </StackPanel>
                            </HierarchicalDataTemplate>
                            <HierarchicalDataTemplate DataType=""{x:Type local2:InvocationItem}""  ItemsSource=""{Binding Children}"">
                                <StackPanel Orientation=""Horizontal"">
                                    <Image  Source=""{Binding Image}"" Margin=""2"" />
                                    <TextBlock Text=""{Binding DisplayName}""  Visibility=""{Binding TextBlockVisibility}"" />
                                </StackPanel>
                            </HierarchicalDataTemplate>

                            <HierarchicalDataTemplate DataType=""{x:Type local2:MessageItem}""  ItemsSource=""{Binding Children}"">
                                <StackPanel Orientation=""Horizontal"">
                                    <Image Source=""{Binding Image}"" Margin=""2"" />
                                    <TextBlock Text=""{Binding DisplayName}""  Visibility=""{Binding TextBlockVisibility}"" />
                                </StackPanel>
                            </HierarchicalDataTemplate>
                        </TreeView.Resources>
                    </TreeView>
                </Border>
            </GroupBox>
            <GridSplitter VerticalAlignment=""Stretch"" HorizontalAlignment=""Stretch"" Grid.Column=""1"" />
            <GroupBox Header=""Events"" Grid.Column=""2"" 
                      Controls:ControlsHelper.HeaderFontWeight=""SemiBold""
                      Controls:ControlsHelper.GroupBoxHeaderForeground=""Black"">

                <Border x:Name=""projBorder2"">
                    <TreeView x:Name=""EventsTreeView""  Grid.Row=""1""  BorderThickness=""1"" ItemsSource=""{Binding EventsTree}"">
                        <TreeView.ItemContainerStyle>
                            <Style TargetType=""{x:Type TreeViewItem}"">
                                <Setter Property=""IsExpanded"" Value=""{Binding IsExpanded, Mode=TwoWay}"" />
                                <Setter Property=""IsSelected"" Value=""{Binding IsSelected, Mode=TwoWay}"" />
                                <Setter Property=""FontWeight"" Value=""Normal"" />
                                <Style.Triggers>
                                    <Trigger Property=""IsSelected"" Value=""True"">
                                        <Setter Property=""FontWeight"" Value=""Bold"" />
                                        <Setter Property=""Background"" Value=""White"" />
                                    </Trigger>
                                </Style.Triggers>
                            </Style>
                        </TreeView.ItemContainerStyle>
                        <TreeView.Resources>
                            <!-- Data Templates -->
                            <HierarchicalDataTemplate DataType=""{x:Type local2:HubEventItem}""  ItemsSource=""{Binding Children}"">
                                <StackPanel Orientation=""Horizontal"">
                                    <Image Source=""{Binding Image}"" Margin=""2"" />
                                    <TextBlock Text=""{Binding DisplayName}""  Visibility=""{Binding TextBlockVisibility}"" />
                                </StackPanel>
                            </HierarchicalDataTemplate>
                            <HierarchicalDataTemplate DataType=""{x:Type local2:MessageItem}""  ItemsSource=""{Binding Children}"">
                                <StackPanel Orientation=""Horizontal"">
                                    <Image Source=""{Binding Image}"" Margin=""2"" />
                                    <TextBlock Text=""{Binding DisplayName}""  Visibility=""{Binding TextBlockVisibility}"" />
                                </StackPanel>
                            </HierarchicalDataTemplate>
                        </TreeView.Resources>
                    </TreeView>
                </Border>
            </GroupBox>
            <GridSplitter VerticalAlignment=""Stretch"" HorizontalAlignment=""Stretch"" Grid.Column=""3"" />
            <GroupBox Header=""State"" Grid.Column=""4"" Controls:ControlsHelper.GroupBoxHeaderForeground=""Black""
                      Controls:ControlsHelper.HeaderFontWeight=""SemiBold"">
                <Border x:Name=""projBorder"">

                    <TreeView x:Name=""StateTreeView""  Grid.Row=""1""  BorderThickness=""1"" ItemsSource=""{Binding StateTree}"">
                        <TreeView.ItemContainerStyle>
                            <Style TargetType=""{x:Type TreeViewItem}"">
                                <Setter Property=""IsExpanded"" Value=""{Binding IsExpanded, Mode=TwoWay}"" />
                                <Setter Property=""IsSelected"" Value=""{Binding IsSelected, Mode=TwoWay}"" />
                                <Setter Property=""FontWeight"" Value=""Normal"" />
                                <Style.Triggers>
                                    <Trigger Property=""IsSelected"" Value=""True"">
                                        <Setter Property=""FontWeight"" Value=""Bold"" />
                                        <Setter Property=""Background"" Value=""White"" />
                                    </Trigger>
                                </Style.Triggers>
                            </Style>
                        </TreeView.ItemContainerStyle>
                        <TreeView.Resources>
                            <BooleanToVisibilityConverter x:Key=""boolToVis"" />

                            <!-- Context menu -->
                            <ContextMenu x:Key =""HubMethodContext""  StaysOpen=""true"">
                                <MenuItem Header=""Open"" Command=""{Binding OpenMethodCommand}"">
                                </MenuItem>
                            </ContextMenu>

                            <!-- Data Templates -->
                            <HierarchicalDataTemplate DataType=""{x:Type local2:HubStateVar}""  ItemsSource=""{Binding Children}"">
                                <StackPanel Orientation=""Horizontal"">
                                    <Image Source=""{Binding Image}"" Margin=""2"" />
                                    <TextBlock Text=""{Binding DisplayName}""  Visibility=""{Binding TextBlockVisibility}"" />
                                </StackPanel>
                            </HierarchicalDataTemplate>
                        </TreeView.Resources>
                    </TreeView>
                </Border>

            </GroupBox>

        </Grid>
        
        <GridSplitter Grid.Row=""1"" Height=""3"" VerticalAlignment=""Stretch"" HorizontalAlignment=""Stretch"" />

        <Grid Grid.Row=""2"">
            <ContentControl x:Name=""dataDisplayContainer"" Visibility=""Hidden"" >
                <Grid>
                    <Grid.Resources>
                        <Style TargetType=""Label"">
                            <Setter Property=""FontSize"" Value=""10.5pt"" />
                        </Style>
                    </Grid.Resources>
                    <Grid.ColumnDefinitions>
                        <ColumnDefinition Width=""Auto"" />
                        <ColumnDefinition Width=""50*"" />
                        <ColumnDefinition Width=""3"" />
                        <ColumnDefinition Width=""50*"" />
                    </Grid.ColumnDefinitions>
                    <Grid Grid.Column=""1"">
                        <Grid.RowDefinitions>
                            <RowDefinition Height=""Auto"" />
                            <RowDefinition Height=""3*"" />
                        </Grid.RowDefinitions>
                        <Label Content=""REQUEST""  Grid.Row=""0"" FontWeight=""SemiBold"" />

                        <Grid  Grid.Row=""1"">
                            <Grid.ColumnDefinitions>
                                <ColumnDefinition Width=""Auto"" />
                                <ColumnDefinition Width=""*"" />
                            </Grid.ColumnDefinitions>
                            <ListBox x:Name=""argListBox"" ItemsSource=""{Binding RequestArguments}"" Grid.Column=""0"" Margin=""5""
                                     DisplayMemberPath=""Name"" SelectedItem=""{Binding SelectedArgument}"" />
                            <Grid Grid.Column=""1"" >
                                <avalonEdit:TextEditor Grid.Row=""1""  Name=""reqDoc"" Document=""{Binding ReqDocument}"" FontFamily=""Consolas"" FontWeight=""Normal"" Margin=""4,4,0,0""  FontSize=""9pt""
				           Background=""White""  
                            SyntaxHighlighting =""{Binding JsonHighLighting}""
>
                                </avalonEdit:TextEditor>
                            </Grid>
                        </Grid>
                    </Grid>

                    <GridSplitter Grid.Column=""2"" VerticalAlignment=""Stretch"" HorizontalAlignment=""Stretch"" />
                    <Grid Grid.Column=""3"">
                        <Grid.RowDefinitions>
                            <RowDefinition Height=""Auto"" />
                            <RowDefinition Height=""3*"" />
                        </Grid.RowDefinitions>
                        <Label Content=""RESPONSE""  Grid.Row=""0"" FontWeight=""SemiBold"" />
                        <avalonEdit:TextEditor Grid.Row=""1""  Name=""responseDoc"" FontFamily=""Consolas"" FontWeight=""Normal"" Margin=""4,4,0,0""  FontSize=""9pt""
				           Background=""#FDFDF5"" 
                            SyntaxHighlighting =""{Binding JsonHighLighting}"">
                        </avalonEdit:TextEditor>
                    </Grid>
                </Grid>
            </ContentControl>
            <Controls:MetroAnimatedSingleRowTabControl TabStripPlacement=""Left"" Grid.Row=""1"" Margin=""5"" x:Name=""tabbedContent"">
                <TabControl.Resources>
                    <Style TargetType=""{x:Type TabItem}""
                                       BasedOn=""{StaticResource {x:Type TabItem}}"">
                        <Setter Property=""HeaderTemplate"">
                            <Setter.Value>
                                <DataTemplate>
                                    <ContentPresenter Content=""{TemplateBinding Content}"">
                                        <ContentPresenter.LayoutTransform>
                                            <RotateTransform Angle=""270"" />
                                        </ContentPresenter.LayoutTransform>
                                    </ContentPresenter>
                                </DataTemplate>
                            </Setter.Value>
                        </Setter>
                    </Style>
                </TabControl.Resources>
                <TabItem Header=""Data""  Controls:ControlsHelper.HeaderFontSize=""18"">
                    <avalonEdit:TextEditor Name=""msgDoc"" FontFamily=""Consolas"" FontWeight=""Normal"" Margin=""5""  FontSize=""9pt"" BorderBrush=""Red"" BorderThickness=""1""
				           Background=""#FDFDF5""  Document=""{Binding Document, Mode=TwoWay, UpdateSourceTrigger=PropertyChanged}""
                            SyntaxHighlighting =""{Binding JsonHighLighting}"">
                    </avalonEdit:TextEditor>
                </TabItem>
                <TabItem Header=""Timeline""  Controls:ControlsHelper.HeaderFontSize=""18"">
                    <Grid>
                        <Grid.RowDefinitions>
                            <RowDefinition Height=""Auto"" />
                            <RowDefinition Height=""*"" />
                        </Grid.RowDefinitions>

                        <oxy:PlotView x:Name=""plot"" Grid.Row=""1"" Model=""{Binding Plot}""  Background=""White"" Foreground=""Gray"">
                        </oxy:PlotView>
                    </Grid>
                </TabItem>
            </Controls:MetroAnimatedSingleRowTabControl>
        </Grid>
    </Grid>
</UserControl>");
            // GetChild finds the element by its x:Name; the cast assumes that name still belongs
            // to a TreeView in the markup above.
            var eventTreeView = (System.Windows.Controls.TreeView)ed.GetChild("EventsTreeView");
            // CreateEvent takes three pieces: the subscriber attaches a delegate to
            // SelectedItemChanged, the unsubscriber detaches it, and the factory builds that
            // delegate from a curried sender-then-args callback. AddToObservable subscribes
            // EventsTreeSink, so every selection change in the Events tree hands its
            // RoutedPropertyChangedEventArgs to the sink. The subscription handle is not kept
            // here, so nothing in create detaches this handler again.
            CommonExtensions.AddToObservable(RuntimeHelpers.CreateEvent<RoutedPropertyChangedEventHandler<Object>, RoutedPropertyChangedEventArgs<Object>>(
                new EventsTreeSubscriber(eventTreeView),
                new EventsTreeUnsubscriber(eventTreeView),
                new EventsTreeHandlerFactory()
                ), new EventsTreeSink(ed));
            // Same wiring as for the Events tree, aimed at the State tree and StateTreeSink. Each
            // tree is fetched by its own name, so the two handlers stay separate even though their
            // event types are identical.
            var stateTreeView = (System.Windows.Controls.TreeView)ed.GetChild("StateTreeView");
            CommonExtensions.AddToObservable(RuntimeHelpers.CreateEvent<RoutedPropertyChangedEventHandler<Object>, RoutedPropertyChangedEventArgs<Object>>(
                new StateTreeSubscriber(stateTreeView),
                new StateTreeUnsubscriber(stateTreeView),
                new StateTreeHandlerFactory()
                ), new StateTreeSink(ed));
            // The argument list raises SelectionChanged rather than SelectedItemChanged, so this
            // uses the SelectionChanged handler and args types. Its SelectedItem is also two-way
            // bound to SelectedArgument, so one selection both updates the view model and reaches
            // ArgListSink.
            var argListBox = (System.Windows.Controls.ListBox)ed.GetChild("argListBox");
            CommonExtensions.AddToObservable(RuntimeHelpers.CreateEvent<SelectionChangedEventHandler, SelectionChangedEventArgs>(
                new ArgListSubscriber(argListBox),
                new ArgListUnsubscriber(argListBox),
                new ArgListHandlerFactory()
                ), new ArgListSink(ed));
            // The method tree is wired last and is the only one whose sink receives hubInfo and
            // the view model as well as the editor.
            var methodTreeView = (System.Windows.Controls.TreeView)ed.GetChild("MethodTreeView");
            CommonExtensions.AddToObservable(RuntimeHelpers.CreateEvent<RoutedPropertyChangedEventHandler<Object>, RoutedPropertyChangedEventArgs<Object>>(
                new MethodTreeSubscriber(methodTreeView),
                new MethodTreeUnsubscriber(methodTreeView),
                new MethodTreeHandlerFactory()
                ), new MethodTreeSink(hubInfo, viewModel, ed));
            // Setting the view model as the root's DataContext lets every binding in the markup
            // resolve against it: the three tree sources, RequestArguments, SelectedArgument,
            // ReqDocument, JsonHighLighting, Document, Plot and ClosedCommand. WPF reports a
            // misnamed path as a binding error rather than throwing. The handlers are attached
            // before this, so selection changes that occur once the trees fill from bound
            // collections already reach the sinks.
            ViewModelBase dataContext = viewModel;
            // ed.Root is the top element parsed from the markup, so this cast holds only while the
            // outer tag stays UserControl.
            var root = (System.Windows.Controls.UserControl)ed.Root;
            root.DataContext = dataContext;
            return root;
        }
        /// <summary>
        /// Predicate handed to ArrayModule.Find by FindFunction; it keeps the searched name and
        /// answers per element.
        /// </summary>
        internal sealed class NameMatcher : FSharpFunc<FunctionInfo, bool>
        {
            public string name;
            internal NameMatcher(string name)
            {
                this.name = name;
            }
            /// <summary>
            /// String.Equals(string, string) compares ordinally and case-sensitively. Two null
            /// names count as equal and a null on one side gives false, so a FunctionInfo without a
            /// name matches only a null search name.
            /// </summary>
            public override bool Invoke(FunctionInfo f)
            {
                return String.Equals(f.name, name);
            }
        }
        /// <summary>
        /// Adds a handler to the Events tree. CreateEvent calls this when a subscription is made,
        /// passing the delegate produced by EventsTreeHandlerFactory.
        /// </summary>
        internal sealed class EventsTreeSubscriber : FSharpFunc<RoutedPropertyChangedEventHandler<Object>, Unit>
        {
            public System.Windows.Controls.TreeView eventTreeView;
            internal EventsTreeSubscriber(System.Windows.Controls.TreeView eventTreeView)
            {
                this.eventTreeView = eventTreeView;
            }
            public override Unit Invoke(RoutedPropertyChangedEventHandler<Object> eventDelegate)
            {
                eventTreeView.SelectedItemChanged += eventDelegate;
                // F# represents the unit value as null, so returning null is the ordinary unit
                // result for these add and remove functions.
                return null;
            }
        }
        /// <summary>
        /// Removes the handler from the Events tree. CreateEvent passes the same delegate instance
        /// the subscriber added, which is what lets the -= find it. This runs only when that
        /// subscription is disposed.
        /// </summary>
        internal sealed class EventsTreeUnsubscriber : FSharpFunc<RoutedPropertyChangedEventHandler<Object>, Unit>
        {
            public System.Windows.Controls.TreeView eventTreeView;
            internal EventsTreeUnsubscriber(System.Windows.Controls.TreeView eventTreeView)
            {
                this.eventTreeView = eventTreeView;
            }
            public override Unit Invoke(RoutedPropertyChangedEventHandler<Object> eventDelegate)
            {
                eventTreeView.SelectedItemChanged -= eventDelegate;
                return null;
            }
        }
        /// <summary>
        /// Holds the curried callback that CreateEvent builds for one subscription. Its Invoke has
        /// the (sender, args) shape RoutedPropertyChangedEventHandler&lt;Object&gt; requires, so a
        /// delegate to it can be attached to the TreeView.
        /// </summary>
        internal class EventsTreeHandlerAdapter
        {
            /// <summary>
            /// The callback takes the sender first and returns a function that takes the event
            /// args.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<object, FSharpFunc<RoutedPropertyChangedEventArgs<Object>, Unit>> callback;
            public EventsTreeHandlerAdapter(FSharpFunc<object, FSharpFunc<RoutedPropertyChangedEventArgs<Object>, Unit>> callback)
            {
                this.callback = callback;
            }
            internal void Invoke(Object sender, RoutedPropertyChangedEventArgs<Object> args)
            {
                // InvokeFast applies both arguments in one call when the callback was built as a
                // two-argument function, and otherwise applies them one at a time; either way the
                // sender goes first. The callback CreateEvent supplies forwards only the args,
                // matching the sink's single-argument type.
                FSharpFunc<object, RoutedPropertyChangedEventArgs<Object>>.InvokeFast(callback, sender, args);
            }
        }
        /// <summary>
        /// Called by CreateEvent once per subscription. It wraps the callback in a new adapter and
        /// returns a delegate bound to that adapter's Invoke, so each subscription owns a distinct
        /// delegate.
        /// </summary>
        internal sealed class EventsTreeHandlerFactory : FSharpFunc<FSharpFunc<object, FSharpFunc<RoutedPropertyChangedEventArgs<Object>, Unit>>, RoutedPropertyChangedEventHandler<Object>>
        {
            internal EventsTreeHandlerFactory()
            {
            }
            public override RoutedPropertyChangedEventHandler<Object> Invoke(FSharpFunc<object, FSharpFunc<RoutedPropertyChangedEventArgs<Object>, Unit>> callback)
            {
                return new RoutedPropertyChangedEventHandler<Object>(new EventsTreeHandlerAdapter(callback).Invoke);
            }
        }
        internal sealed partial class EventsTreeSink : FSharpFunc<RoutedPropertyChangedEventArgs<Object>, Unit>
        {
            /// <summary>
            /// Keeps the parsed editor so the sink can reach the named controls of this particular
            /// instance when a selection arrives.
            /// </summary>
            public XamlFile editor;
            internal EventsTreeSink(XamlFile editor)
            {
                this.editor = editor;
            }
        }
        /// <summary>
        /// Mirrors EventsTreeSubscriber for the State tree; only the field name differs.
        /// </summary>
        internal sealed class StateTreeSubscriber : FSharpFunc<RoutedPropertyChangedEventHandler<Object>, Unit>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public System.Windows.Controls.TreeView eventTarget;
            internal StateTreeSubscriber(System.Windows.Controls.TreeView eventTarget)
            {
                this.eventTarget = eventTarget;
            }
            public override Unit Invoke(RoutedPropertyChangedEventHandler<Object> eventDelegate)
            {
                eventTarget.SelectedItemChanged += eventDelegate;
                return null;
            }
        }
        /// <summary>
        /// Mirrors EventsTreeUnsubscriber for the State tree, detaching exactly the delegate the
        /// subscriber attached.
        /// </summary>
        internal sealed class StateTreeUnsubscriber : FSharpFunc<RoutedPropertyChangedEventHandler<Object>, Unit>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public System.Windows.Controls.TreeView eventTarget;
            internal StateTreeUnsubscriber(System.Windows.Controls.TreeView eventTarget)
            {
                this.eventTarget = eventTarget;
            }
            public override Unit Invoke(RoutedPropertyChangedEventHandler<Object> eventDelegate)
            {
                eventTarget.SelectedItemChanged -= eventDelegate;
                return null;
            }
        }
        /// <summary>
        /// Adapter for State tree selection changes: it forwards sender and args to the curried
        /// callback in that order.
        /// </summary>
        internal class StateTreeHandlerAdapter
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<object, FSharpFunc<RoutedPropertyChangedEventArgs<Object>, Unit>> callback;
            public StateTreeHandlerAdapter(FSharpFunc<object, FSharpFunc<RoutedPropertyChangedEventArgs<Object>, Unit>> callback)
            {
                this.callback = callback;
            }
            internal void Invoke(Object sender, RoutedPropertyChangedEventArgs<Object> args)
            {
                // Same two-argument application as the Events adapter; only args reach
                // StateTreeSink.
                FSharpFunc<object, RoutedPropertyChangedEventArgs<Object>>.InvokeFast(callback, sender, args);
            }
        }
        /// <summary>
        /// Creates one StateTreeHandlerAdapter and its delegate for each subscription made through
        /// CreateEvent.
        /// </summary>
        internal sealed class StateTreeHandlerFactory : FSharpFunc<FSharpFunc<object, FSharpFunc<RoutedPropertyChangedEventArgs<Object>, Unit>>, RoutedPropertyChangedEventHandler<Object>>
        {
            internal StateTreeHandlerFactory()
            {
            }
            public override RoutedPropertyChangedEventHandler<Object> Invoke(FSharpFunc<object, FSharpFunc<RoutedPropertyChangedEventArgs<Object>, Unit>> callback)
            {
                return new RoutedPropertyChangedEventHandler<Object>(new StateTreeHandlerAdapter(callback).Invoke);
            }
        }
        internal sealed partial class StateTreeSink : FSharpFunc<RoutedPropertyChangedEventArgs<Object>, Unit>
        {
            /// <summary>
            /// Lets the State tree sink reach controls of the same parsed instance it was wired to.
            /// </summary>
            public XamlFile editor;
            internal StateTreeSink(XamlFile editor)
            {
                this.editor = editor;
            }
        }
        /// <summary>
        /// Attaches to the ListBox SelectionChanged event. Its args carry AddedItems and
        /// RemovedItems rather than the OldValue and NewValue that the tree events provide.
        /// </summary>
        internal sealed class ArgListSubscriber : FSharpFunc<SelectionChangedEventHandler, Unit>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public System.Windows.Controls.ListBox eventTarget;
            internal ArgListSubscriber(System.Windows.Controls.ListBox eventTarget)
            {
                this.eventTarget = eventTarget;
            }
            public override Unit Invoke(SelectionChangedEventHandler eventDelegate)
            {
                eventTarget.SelectionChanged += eventDelegate;
                return null;
            }
        }
        /// <summary>
        /// Detaches the SelectionChanged delegate that ArgListSubscriber attached, once its
        /// subscription is disposed.
        /// </summary>
        internal sealed class ArgListUnsubscriber : FSharpFunc<SelectionChangedEventHandler, Unit>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public System.Windows.Controls.ListBox eventTarget;
            internal ArgListUnsubscriber(System.Windows.Controls.ListBox eventTarget)
            {
                this.eventTarget = eventTarget;
            }
            public override Unit Invoke(SelectionChangedEventHandler eventDelegate)
            {
                eventTarget.SelectionChanged -= eventDelegate;
                return null;
            }
        }
        /// <summary>
        /// Gives the list's curried callback the (sender, SelectionChangedEventArgs) shape of
        /// SelectionChangedEventHandler.
        /// </summary>
        internal class ArgListHandlerAdapter
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<object, FSharpFunc<SelectionChangedEventArgs, Unit>> callback;
            public ArgListHandlerAdapter(FSharpFunc<object, FSharpFunc<SelectionChangedEventArgs, Unit>> callback)
            {
                this.callback = callback;
            }
            internal void Invoke(Object sender, SelectionChangedEventArgs args)
            {
                FSharpFunc<object, SelectionChangedEventArgs>.InvokeFast(callback, sender, args);
            }
        }
        /// <summary>
        /// Produces a fresh SelectionChangedEventHandler per subscription; CreateEvent keeps that
        /// instance so the unsubscriber can remove the same one.
        /// </summary>
        internal sealed class ArgListHandlerFactory : FSharpFunc<FSharpFunc<object, FSharpFunc<SelectionChangedEventArgs, Unit>>, SelectionChangedEventHandler>
        {
            internal ArgListHandlerFactory()
            {
            }
            public override SelectionChangedEventHandler Invoke(FSharpFunc<object, FSharpFunc<SelectionChangedEventArgs, Unit>> callback)
            {
                return new SelectionChangedEventHandler(new ArgListHandlerAdapter(callback).Invoke);
            }
        }
        internal sealed partial class ArgListSink : FSharpFunc<SelectionChangedEventArgs, Unit>
        {
            /// <summary>
            /// Gives the argument list sink access to this instance's named controls, such as
            /// reqDoc and responseDoc.
            /// </summary>
            public XamlFile editor;
            internal ArgListSink(XamlFile editor)
            {
                this.editor = editor;
            }
        }
        /// <summary>
        /// Attaches to the Method tree's SelectedItemChanged using the delegate from
        /// MethodTreeHandlerFactory.
        /// </summary>
        internal sealed class MethodTreeSubscriber : FSharpFunc<RoutedPropertyChangedEventHandler<Object>, Unit>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public System.Windows.Controls.TreeView eventTarget;
            internal MethodTreeSubscriber(System.Windows.Controls.TreeView eventTarget)
            {
                this.eventTarget = eventTarget;
            }
            public override Unit Invoke(RoutedPropertyChangedEventHandler<Object> eventDelegate)
            {
                eventTarget.SelectedItemChanged += eventDelegate;
                return null;
            }
        }
        /// <summary>
        /// Detaches that same delegate from the Method tree.
        /// </summary>
        internal sealed class MethodTreeUnsubscriber : FSharpFunc<RoutedPropertyChangedEventHandler<Object>, Unit>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public System.Windows.Controls.TreeView eventTarget;
            internal MethodTreeUnsubscriber(System.Windows.Controls.TreeView eventTarget)
            {
                this.eventTarget = eventTarget;
            }
            public override Unit Invoke(RoutedPropertyChangedEventHandler<Object> eventDelegate)
            {
                eventTarget.SelectedItemChanged -= eventDelegate;
                return null;
            }
        }
        /// <summary>
        /// Adapter for Method tree selection changes, passing sender then args to the callback.
        /// </summary>
        internal class MethodTreeHandlerAdapter
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<object, FSharpFunc<RoutedPropertyChangedEventArgs<Object>, Unit>> callback;
            public MethodTreeHandlerAdapter(FSharpFunc<object, FSharpFunc<RoutedPropertyChangedEventArgs<Object>, Unit>> callback)
            {
                this.callback = callback;
            }
            internal void Invoke(Object sender, RoutedPropertyChangedEventArgs<Object> args)
            {
                FSharpFunc<object, RoutedPropertyChangedEventArgs<Object>>.InvokeFast(callback, sender, args);
            }
        }
        /// <summary>
        /// One MethodTreeHandlerAdapter and delegate per subscription on the Method tree.
        /// </summary>
        internal sealed class MethodTreeHandlerFactory : FSharpFunc<FSharpFunc<object, FSharpFunc<RoutedPropertyChangedEventArgs<Object>, Unit>>, RoutedPropertyChangedEventHandler<Object>>
        {
            internal MethodTreeHandlerFactory()
            {
            }
            public override RoutedPropertyChangedEventHandler<Object> Invoke(FSharpFunc<object, FSharpFunc<RoutedPropertyChangedEventArgs<Object>, Unit>> callback)
            {
                return new RoutedPropertyChangedEventHandler<Object>(new MethodTreeHandlerAdapter(callback).Invoke);
            }
        }
        internal sealed partial class MethodTreeSink : FSharpFunc<RoutedPropertyChangedEventArgs<Object>, Unit>
        {
            /// <summary>
            /// Unlike the other sinks, this one also carries the hubInfo and view model given to
            /// create. vm is the same instance set as the root's DataContext, so changes made
            /// through it show in the bound controls.
            /// </summary>
            public HubInfo hubInfo;
            public HubEditorViewModel vm;
            public XamlFile editor;
            internal MethodTreeSink(HubInfo hubInfo, HubEditorViewModel vm, XamlFile editor)
            {
                this.hubInfo = hubInfo;
                this.vm = vm;
                this.editor = editor;
            }
        }
    }
}
