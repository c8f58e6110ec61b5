/*
 * Supplies F# function objects for the JavaScript editor view: attaching and detaching Loaded
 * handlers on a user control, adapting a curried F# callback into a WPF RoutedEventHandler, and
 * reinstalling AvalonEdit code folding on a text area. RoutedHandlerFactory yields delegates of
 * the type LoadedHandlerAdder and LoadedHandlerRemover take, so one callback can be turned into a
 * handler, subscribed and later unsubscribed. FoldingInstaller keeps at most one folding manager
 * per view model at a time by uninstalling the stored one before installing and storing a new one.
 */
namespace BraviNo.Tresi {
    using ICSharpCode.AvalonEdit.Editing;
    using Microsoft.FSharp.Core;
    using System;
    using System.Runtime.CompilerServices;
    using Collections = Microsoft.FSharp.Collections;
    
    
    [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Module)]
    public static partial class JsEditorView {
        [global::System.Serializable()]
        internal sealed class LoadedHandlerAdder : global::Microsoft.FSharp.Core.FSharpFunc<System.Windows.RoutedEventHandler, global::Microsoft.FSharp.Core.Unit> {
            public System.Windows.Controls.UserControl control;
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
            internal LoadedHandlerAdder(System.Windows.Controls.UserControl control) {
                this.control = control;
            }
            public override global::Microsoft.FSharp.Core.Unit Invoke(System.Windows.RoutedEventHandler eventDelegate) {
                // Adding the same delegate twice makes it run twice per Loaded event, since WPF
                // events combine handlers as a multicast list.
                control.Loaded += eventDelegate;
                return null;
            }
        }
        
        [global::System.Serializable()]
        internal sealed class LoadedHandlerRemover : global::Microsoft.FSharp.Core.FSharpFunc<System.Windows.RoutedEventHandler, global::Microsoft.FSharp.Core.Unit> {
            public System.Windows.Controls.UserControl control;
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
            internal LoadedHandlerRemover(System.Windows.Controls.UserControl control) {
                this.control = control;
            }
            public override global::Microsoft.FSharp.Core.Unit Invoke(System.Windows.RoutedEventHandler eventDelegate) {
                // Removal matches by delegate equality, so it only detaches a handler when given
                // the delegate that was added, or one bound to the same target and method; an
                // unknown delegate is ignored.
                control.Loaded -= eventDelegate;
                return null;
            }
        }
        
        [global::System.Serializable()]
        [global::System.Runtime.InteropServices.StructLayout(global::System.Runtime.InteropServices.LayoutKind.Auto, CharSet=global::System.Runtime.InteropServices.CharSet.Auto)]
        [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
        [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Closure)]
        internal sealed class RoutedEventWrapper {
            [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            public global::Microsoft.FSharp.Core.FSharpFunc<object, global::Microsoft.FSharp.Core.FSharpFunc<System.Windows.RoutedEventArgs, global::Microsoft.FSharp.Core.Unit>> callback;
            public RoutedEventWrapper(global::Microsoft.FSharp.Core.FSharpFunc<object, global::Microsoft.FSharp.Core.FSharpFunc<System.Windows.RoutedEventArgs, global::Microsoft.FSharp.Core.Unit>> callback) {
                this.callback = callback;
            }
            internal void Invoke(object sender, System.Windows.RoutedEventArgs args) {
                // InvokeFast passes both arguments in one call when the callback supports that,
                // and otherwise applies sender first and then args to the function it returns.
                global::Microsoft.FSharp.Core.FSharpFunc<object, System.Windows.RoutedEventArgs>.InvokeFast<global::Microsoft.FSharp.Core.Unit>(this.callback, sender, args);
            }
        }
        
        [global::System.Serializable()]
        internal sealed class RoutedHandlerFactory : global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.FSharpFunc<object, global::Microsoft.FSharp.Core.FSharpFunc<System.Windows.RoutedEventArgs, global::Microsoft.FSharp.Core.Unit>>, System.Windows.RoutedEventHandler> {
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
            internal RoutedHandlerFactory() {
            }
            public override System.Windows.RoutedEventHandler Invoke(global::Microsoft.FSharp.Core.FSharpFunc<object, global::Microsoft.FSharp.Core.FSharpFunc<System.Windows.RoutedEventArgs, global::Microsoft.FSharp.Core.Unit>> callback) {
                // Each call builds a new wrapper, so two handlers made from the same callback are
                // not equal and one cannot remove the other; the returned delegate must be kept to
                // detach it later.
                return new JsEditorView.RoutedEventWrapper(callback).Invoke;
            }
        }
        
        [global::System.Serializable()]
        internal sealed class FoldingInstaller : global::Microsoft.FSharp.Core.FSharpFunc<System.Windows.RoutedEventArgs, global::Microsoft.FSharp.Core.Unit> {
            public JsEditorViewModel vm;
            public TextArea area;
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
            internal FoldingInstaller(JsEditorViewModel vm, TextArea area) {
                this.vm = vm;
                this.area = area;
            }
            public override global::Microsoft.FSharp.Core.Unit Invoke(System.Windows.RoutedEventArgs args) {
                ICSharpCode.AvalonEdit.Folding.FoldingManager manager = vm.FoldingManager;
                // On the first call vm.FoldingManager is null and nothing is uninstalled; on later
                // calls the previous manager is removed first, so only the newly installed one
                // stays attached.
                if ((object.ReferenceEquals(manager, null) == false)) {
                    ICSharpCode.AvalonEdit.Folding.FoldingManager.Uninstall(vm.FoldingManager);
                }
                else {
                }
                // The stored manager is what the next invocation uninstalls, so replacing
                // vm.FoldingManager elsewhere without uninstalling it would leave that earlier
                // manager attached to its text area.
                vm.FoldingManager = ICSharpCode.AvalonEdit.Folding.FoldingManager.Install(area);
                return null;
            }
        }
    }
}
